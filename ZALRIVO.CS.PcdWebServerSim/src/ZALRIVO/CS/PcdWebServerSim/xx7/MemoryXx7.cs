/*
 * Abstract base for xx7 memory images that gives each one a DataHandlerXx7 built over the image
 * itself.
 */
namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public abstract class MemoryXx7 : MemoryBase<PdpXx7, PdpValueXx7>
    {
        public MemoryXx7(string iFileName, string iFullFileName, bool iLittleEndian, DatabaseXx7 iDatabase)
            : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
        {
                m_DataHandler = new DataHandlerXx7(this);
        }
    }
}
