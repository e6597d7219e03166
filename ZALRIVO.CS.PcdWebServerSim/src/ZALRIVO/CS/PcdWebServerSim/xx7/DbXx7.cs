/*
 * Represents a DB file whose data follows a 36-byte header. The header is read once and cached,
 * and IsValid passes it to DBFileValidator. Load reads the header's DBLength bytes after the
 * header, and Save writes the memory back from the same offset. DBFileValidator accepts a file
 * only when the header checks pass and the number at the end of the file name equals the header's
 * block number.
 */
using System.IO;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class DbXx7 : MemoryXx7
    {
        private S7FileHeader m_FileHeader;

        public DbXx7(string iFileName, string iFullFileName, bool iLittleEndian, DatabaseXx7 iDatabase)
            : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
        {
        }

        public S7FileHeader LoadFileHeader()
        {
            S7FileHeader lS7FileHeader;

            FileStream stream = Open(FileAccess.Read);

            try
            {
                lS7FileHeader = new S7FileHeader(stream, m_LittleEndian);
            }
            finally
            {
                // The stream is closed even when reading the header throws.
                stream.Close();
            }

            return lS7FileHeader;
        }

        public override bool IsValid()
        {
            if (m_FileHeader == null)
            {
                m_FileHeader = LoadFileHeader();
            }

            var lValidator = new DBFileValidator(m_FileHeader, m_FileName);
            bool lResult = lValidator.IsValid();
            return lResult;
        }

        public override void Save()
        {
            WriteMemory(S7FileHeader.cHeaderSize);
        }

        public override void Load()
        {
            if (m_FileHeader == null)
            {
                m_FileHeader = LoadFileHeader();
            }
            ReadMemory(S7FileHeader.cHeaderSize, m_FileHeader.DBLength);
        }
    }

    public class DBFileValidator
    {
        private S7FileHeader m_FileHeader;
        private string m_FileName = string.Empty;

        public DBFileValidator(S7FileHeader iHeader, string iFileName)
        {
            m_FileHeader = iHeader;
            m_FileName = iFileName;
        }

        public bool IsValid()
        {
            bool lResult = false;

            if (m_FileHeader.IsValid())
            {
                lResult = true;
                // check if filename and number are the same
                // FileName can be 'DB' or ZERO + 'DB' before
                string lNumber = m_FileName.Substring(m_FileName.Length - 4);
                // The last four characters must parse as an integer, so "DB0012" gives 12. A
                // shorter name throws ArgumentOutOfRangeException and a non-digit ending throws
                // FormatException; both exceptions leave IsValid.
                int lNumberInFile = int.Parse(lNumber);

                if (lNumberInFile != m_FileHeader.BausteinNumber())
                {
                    lResult = false;
                }
            }

            return lResult;
        }
    }
}
