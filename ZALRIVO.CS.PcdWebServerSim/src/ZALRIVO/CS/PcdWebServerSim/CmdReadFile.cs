/*
 * Reads back a stored order-value list. The unescaped query is the list name, and execution reads
 * each listed PDP from the station database and returns one "pdp=value" line per tag.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class CmdReadFile<T,V> : Command where T : PDP, new() where V : PDPValue<T>, new()
    {
        public const string Name = "ReadFile.exe";

        protected override string GetName()
        {
            return Name;
        }

        private string m_ListName = "";

        public override void Create(string iQuery)
        {
            string lQuery = Uri.UnescapeDataString(iQuery);
            m_ListName = lQuery;
        }

        public string ListName
        {
            get
            {
                return m_ListName;
            }
        }

        public override string Execute(Station iStation)
        {
            StationWithDatabase<T, V> lStation = iStation as StationWithDatabase<T, V>;
            List<T> lPDP = lStation.GetOrderValueList(ListName);
            String lResult = String.Empty;

            // Tags A and B holding 1 and 2 give "A=1\nB=2\n"; an empty list gives an empty string.
            foreach (T lPdp in lPDP)
            {
                V lValue = lStation.Database.ReadPDP(lPdp);
                lResult += lPdp.ToString() + "=" + lValue.ToString() + '\n';
            }
            return lResult;
        }

        /// <summary>
        /// Returns false when GetOrderValueList yields null for this name; Execute relies on this
        /// check, because a null list would throw in its loop.
        /// </summary>
        public override bool Verify(Station iStation)
        {
            StationWithDatabase<T, V> lStation = iStation as StationWithDatabase<T, V>;
            List<T> lPDP = lStation.GetOrderValueList(ListName);
            return (!(lPDP == null));
        }
    }
}
