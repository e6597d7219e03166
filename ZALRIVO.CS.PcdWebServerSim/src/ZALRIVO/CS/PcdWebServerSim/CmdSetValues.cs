/*
 * Writes several PDP values in one request. Create splits the raw query on '&' into name=value
 * pairs, unescapes each side and parses it into a PDPParameter. Execute then writes the pairs in
 * order through the station database, and all writes share one delayed-save collector.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class CmdSetValues <T, V> : Command where T : PDP, new()
                                               where V : PDPValue<T>, new()
    {
        public const string Name = "setValues.exe";

        protected override string GetName()
        {
            return Name;
        }

        private List<PDPParameter<T, V>> m_PDPParameters = new List<PDPParameter<T, V>>();

        public override void Create(string iQuery)
        {
            char[] lDelimiters = { '&' };
            // The query is split before it is unescaped, so an escaped '&' or '=' stays inside a
            // name or value.
            string[] lPDPParameters = iQuery.Split(lDelimiters);

            foreach (string lPDPParameter in lPDPParameters)
            {
                char[] lInnerDelimiters = { '=' };
                string[] lParameters = lPDPParameter.Split(lInnerDelimiters);
                // Each pair needs exactly one '=': "a=1&b" throws for "b". An empty query also
                // throws, because it splits into one empty part.
                if (lParameters.Length != 2)
                {
                    ThrowResponseException("PDP {0} without value", Uri.UnescapeDataString(lPDPParameter));
                }

                PDPParameter<T, V> lParameter = new PDPParameter<T, V>(Uri.UnescapeDataString(lParameters[0]), Uri.UnescapeDataString(lParameters[1]));

                m_PDPParameters.Add(lParameter);
            }
        }

        public List<PDPParameter<T, V>> PDPParameters
        {
            get
            {
                return m_PDPParameters;
            }
        }

        public override string Execute(Station iStation)
        {
            StationWithDatabase<T, V> lStation = iStation as StationWithDatabase<T, V>;

            // The using block disposes the collector once, after the last write or as soon as a
            // write throws.
            using (Database.DelayedSaveCollector collector = new Database.DelayedSaveCollector())
            {
                foreach (PDPParameter<T,V> i in m_PDPParameters)
                {
                    lStation.Database.WritePDP(i.PDP, i.Value, collector);
                }
            }
            return "Done.";
        }

        public override bool Verify(Station iStation)
        {
            return true;
        }
    }
}
