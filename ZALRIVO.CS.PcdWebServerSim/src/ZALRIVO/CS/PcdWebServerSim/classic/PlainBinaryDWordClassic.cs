/*
 * Like the plain binary memory, but Load keeps only whole four-byte words; Save writes the image
 * back from offset zero.
 */
using System;
using System.IO;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class PlainBinaryDWordClassic : MemoryClassic
    {
        public PlainBinaryDWordClassic(string iFileName, string iFullFileName, bool iLittleEndian, Database_classic iDatabase)
          : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
        {

        }
        #region implementation of abstract Memory
        public override bool IsValid()
        {
            return true;
        }

        public override void Load()
        {
          FileInfo fi = new FileInfo(m_FullFileName);
          int size = (int)fi.Length;
          // Rounds down to a multiple of four: a 10-byte file gives 8, and its last 2 bytes are
          // neither read nor overwritten by Save.
          size = (size / 4) * 4; // we want dwords
          ReadMemory(0, size);
        }

        public override void Save()
        {
            WriteMemory(0);
        }
        #endregion

    }
}
