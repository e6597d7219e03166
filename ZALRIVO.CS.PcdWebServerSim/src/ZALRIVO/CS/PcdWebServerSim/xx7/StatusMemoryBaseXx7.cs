/*
 * Acts as a read-only status memory. Every read returns a new value built from one fixed status
 * string, whatever PDP is asked for. Writes, saving and loading do nothing, and the memory always
 * reports itself valid.
 */
using ZALRIVO.CS.PcdWebServerSim.Database;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class StatusMemoryBaseXx7 : MemoryBase<PdpXx7, PdpValueXx7>
    {
        public StatusMemoryBaseXx7(string iFileName,
            string iFullFileName, bool iLittleEndian, DatabaseXx7 iDatabase)
            : base(iFileName, iFullFileName, iLittleEndian, iDatabase)
        {
        }

        public override PdpValueXx7 GetValue(PdpXx7 iPDP)
        {
            PdpValueXx7 pdpValue;
            // The value is built under the base class's lock, even though no stored state is read.
            lock (m_SyncObject)
            {
                pdpValue = new PdpValueXx7(iPDP, "Pcd3.MSim V1.0    RUN");
            }
            return pdpValue;
        }

        public override void SetValue(PdpXx7 iPDP, PdpValueXx7 iValue, DelayedSaveCollector delayedSaveCollector)
        {
            // fixed value
        }

        public override void Save()
        {
            // fixed value
        }

        public override bool IsValid()
        {
            return true;
        }

        public override void Load()
        {
            // fixed value
        }
    }
}
