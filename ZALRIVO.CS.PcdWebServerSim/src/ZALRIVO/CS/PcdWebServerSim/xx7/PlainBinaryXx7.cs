/*
 * Memory image backed by a whole file with no header; it always reports itself valid, loads every
 * byte from offset 0 and saves back from offset 0.
 */
using System.IO;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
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
            FileInfo fi = new FileInfo(m_FullFileName);
            ReadMemory(0, (int)fi.Length);
        }

        public override void Save()
        {
            WriteMemory(0);
        }
    }
}
