/*
 * An xx7 memory block attaches a DataHandlerXx7 built over itself when constructed.
 * DBFileValidator accepts a block file only when its S7 header is valid and the header's block
 * number matches the file name.
 */
namespace ElveRo.PcdWebServerSim.xx7
{
    public abstract class MemoryXx7 : 
        MemoryBase<PdpXx7, PdpValueXx7>
    {
        public MemoryXx7(string iFileName, string iFullFileName, bool iLittleEndian, DatabaseXx7 iDatabase)
            : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
        {
            //create data handler on file 
            m_DataHandler = new DataHandlerXx7(this);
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
            bool result = false;

            if (m_FileHeader.IsValid())
            {
                // Reached only after a valid header. A name ending in "0012" gives 12; a name
                // shorter than four characters throws ArgumentOutOfRangeException, and a non-digit
                // ending makes int.Parse throw FormatException.
                string nrOfBst = m_FileName.Substring(m_FileName.Length - 4);
                int nr = int.Parse(nrOfBst);
                result = true;
                if (nr != m_FileHeader.BausteinNumber())
                {
                    result = false;
                }

            }
            return result;
        }
    }
}
