/*
 * Parses a query string into a list of data-point descriptors and answers it by reading each
 * descriptor from the station's database. The values come back joined with '&' in query order.
 * Create must run before Execute, because Execute only walks the list that Create filled. Verify
 * accepts every station.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class CmdGetValues<T, V> : Command where T : PDP, new()
                                  where V : PDPValue<T>, new()
    {
        public const string Name = "getValues.exe";

        private readonly List<T> pdpList = new List<T>();

        protected override string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Выполняет постобработку свойств команды
        /// </summary>
        /// <param name="iQuery">Query-строка команды</param>
        public override void Create(string iQuery)
        {
            // The whole query is unescaped before the split, so an encoded separator also splits:
            // "a%26b" yields the two arguments "a" and "b". An empty query still yields one
            // argument, the empty string.
            string lQuery = Uri.UnescapeDataString(iQuery);

            string[] lArgs = lQuery.Split('&');
            foreach(string lArg in lArgs)
            {
                T pdp = new T();
                pdp.Create(lArg);
                pdpList.Add(pdp);
            }
        }

        public List<T> Pdps
        {
            get
            {
                return pdpList;
            }
        }

        public override string Execute(Station iStation)
        {
            // Throws InvalidCastException unless the station is a StationWithDatabase with the
            // same type arguments.
            StationWithDatabase<T,V> lStation = (StationWithDatabase<T,V>)iStation;
            bool firstOk = true;
            StringBuilder result = new StringBuilder();
            foreach (T pdp in pdpList)
            {
                if (!firstOk)
                {
                    result.Append('&');
                }
                else
                {
                    firstOk = false;
                }
                V pdpv = lStation.Database.ReadPDP(pdp);

                result.Append(pdpv);
            }
            return result.ToString();
        }

        public override bool Verify(Station iStation)
        {
            return true;
        }
    }
}
