/*
 * Writes one PDP value from a query of the form name=value or name+value and returns the written
 * value as text. Create splits the query at its first separator, decodes both halves and parses
 * them into a PDPParameter. Execute writes that parameter without a save collector.
 */
using System;
using System.Text;

using ZALRIVO.CS.Core.Util;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class CmdWriteValue <T, V> : Command where T : PDP , new()
                                                where V : PDPValue<T>, new()
    {
        public const string Name = "writeVal.exe";

        protected override string GetName()
        {
            return Name;
        }

        private PDPParameter<T,V> m_PDPParameter;

        public override void Create(string iQuery)
        {
            int lEqualPos = iQuery.IndexOf('=');
            int lPlusPos = iQuery.IndexOf('+');
            int lPosition;

            // A query with neither separator throws before any parsing.
            if (lEqualPos == -1 && lPlusPos == -1)
            {
                ThrowResponseException("PDP {0} without value", iQuery);
            }

            // When both separators are present the earlier one wins: "A+B=C" splits at '+' into
            // name "A" and value "B=C".
            if (lEqualPos >= 0 && lPlusPos >= 0)
            {
                lPosition = Math.Min(lPlusPos, lEqualPos);
            }
            else
            {
                lPosition = (lEqualPos >= 0) ? lEqualPos : lPlusPos;
            }

            string lPDP = iQuery.Substring(0, lPosition);
            string lPDPValue = iQuery.Substring(lPosition + 1);

            lPDP = HttpUtility.UrlDecode(lPDP, ASCIIEncoding.Default);

            // Any '+' left in the value becomes a space before decoding, so "MW10=a+b" gives the
            // value text "a b".
            lPDPValue = lPDPValue.Replace('+', ' ');

            lPDPValue = HttpUtility.UrlDecode(lPDPValue, ASCIIEncoding.Default);

            m_PDPParameter = new PDPParameter<T, V>(lPDP, lPDPValue);
        }

        public PDPParameter<T, V> PDPParameter
        {
            get
            {
                return m_PDPParameter;
            }
        }

        public override string Execute(Station iStation)
        {
            StationWithDatabase<T, V> lStation = iStation as StationWithDatabase<T, V>;
            lStation.Database.WritePDP(m_PDPParameter.PDP, m_PDPParameter.Value);
            return m_PDPParameter.Value.ToString();
        }

        public override bool Verify(Station iStation)
        {
            return true;
        }

    }
}
