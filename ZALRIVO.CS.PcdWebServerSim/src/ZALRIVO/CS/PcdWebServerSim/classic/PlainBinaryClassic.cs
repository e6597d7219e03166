/*
 * Memory whose file is a plain byte dump: Load reads every byte from offset zero, and Save writes
 * the whole image back at offset zero.
 */
using System;
using System.IO;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class PlainBinaryClassic : MemoryClassic
    {
        public PlainBinaryClassic(string iFileName, string iFullFileName, bool iLittleEndian, Database_classic iDatabase)
          : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
        {

        }
        #region implementation of abstract Memory
        public override bool IsValid()
        {
            // There is no header or checksum to check, so any file counts as valid.
            return true;
        }

        public override void Load()
        {
          // The cast to int assumes a file shorter than 2 GB.
          FileInfo fi = new FileInfo(m_FullFileName);
          ReadMemory(0, (int)fi.Length);
        }

        public override void Save()
        {
            WriteMemory(0);
        }
        #endregion

    }
}
