/*
 * Binds the generic memory to classic PDP types and gives it a DataHandlerClassic that works on
 * this memory, which GetValue and SetValue then use.
 */
namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public abstract class MemoryClassic : MemoryBase<PdpClassic, PdpValueClassic>
    {
        /// <summary>
        /// constructor
        /// </summary>
        public MemoryClassic(string iFileName, string iFullFileName, bool iLittleEndian, Database_classic iDatabase)
            : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
        {
            m_DataHandler = new DataHandlerClassic(this);
        }


    }

}
