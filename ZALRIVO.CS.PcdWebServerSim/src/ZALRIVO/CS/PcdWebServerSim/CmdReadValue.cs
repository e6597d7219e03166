/*
 * Reads a single PDP. Create parses the unescaped query into a PDP, and Execute reads that PDP's
 * current value from the station database and returns the value as text.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class CmdReadValue <TPDP, TPDPValue> : Command where TPDP : PDP , new()
                                                  where TPDPValue : PDPValue<TPDP>, new()
    {
        public const string Name = "readVal.exe";
        private TPDP m_pdp;

        protected override string GetName()
        {
            return Name;
        }

        public override void Create(string iQuery)
        {
            string lQuery = Uri.UnescapeDataString(iQuery);
            m_pdp = new TPDP();
            m_pdp.Create(lQuery);
        }

        public TPDP PDP
        {
            get
            {
                return m_pdp;
            }
        }

        public override string Execute(Station iStation)
        {
            StationWithDatabase<TPDP, TPDPValue> lStation = iStation as StationWithDatabase<TPDP, TPDPValue>;
            PDPValue<TPDP> lValue = lStation.Database.ReadPDP(m_pdp);
            return lValue.ToString();
        }

        /// <summary>
        /// Always true, so nothing is checked before Execute; a station of another type makes the
        /// as-cast in Execute yield null.
        /// </summary>
        public override bool Verify(Station iStation)
        {
            return true;
        }

    }
}
