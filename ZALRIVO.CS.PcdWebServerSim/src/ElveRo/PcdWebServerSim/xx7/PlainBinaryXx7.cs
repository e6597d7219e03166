/*
 * Memory image kept in a plain binary file: it always reports valid, Load passes the file's byte
 * length to ReadMemory at offset 0, and Save writes memory back from offset 0.
 */
using System.IO;

namespace ElveRo.PcdWebServerSim.xx7
{
  public class PlainBinaryXx7 : MemoryXx7
  {
    public PlainBinaryXx7(string iFileName, string iFullFileName, bool iLittleEndian, DatabaseXx7 iDatabase)
      : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
    {
    }

    public override bool IsValid()
    {
      return true;
    }

    public override void Load()
    {
      FileInfo xFI = new FileInfo(this.m_FullFileName);
      this.ReadMemory(0, (int)xFI.Length);
    }

    public override void Save()
    {
      this.WriteMemory(0);
    }
  }
}
