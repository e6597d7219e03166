/*
 * Turns an order-values query into a named list of PDP tags and, when executed, asks the station
 * to store that list under its name; the read-file command looks the same name up on the station
 * later. The query is unescaped and split on '+', its first three parts are kept as the list name
 * and two further fields, and every later part becomes one tag.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class CmdOrderValues <T, V> : Command where T : PDP , new()
                                             where V : PDPValue<T>, new()
    {
        public const string Name = "OrderValues.exe";

        protected override string GetName()
        {
            return Name;
        }

        private string m_ListName = "";
        private string m_Dummy = "";
        private string m_Size = "";

        private List<T> m_Tags = new List<T>();

        public override void Create(string iQuery)
        {
            string lQuery = Uri.UnescapeDataString(iQuery);

            char[] lDelimiters = { '+' };
            string[] lParameters = lQuery.Split(lDelimiters);

            // Fewer than four parts throws, so at least one tag is required: "L+x+4+A" yields list
            // "L" and one tag "A", while "L+x+4" fails.
            if (lParameters.Length <= 3)
            {
                ThrowResponseException("to less parameter");
            }

            m_ListName = lParameters[0];
            m_Dummy = lParameters[1];
            m_Size = lParameters[2];

            for (int i = 3; i < lParameters.Length; i++)
            {
                T lPDP = new T();
                lPDP.Create(lParameters[i]);

                // Tags are only ever appended, so a second Create on the same instance adds to the
                // earlier tags.
                m_Tags.Add(lPDP);
            }
        }

        public string ListName
        {
            get
            {
                return m_ListName;
            }
        }

        public List<T> Tags
        {
            get
            {
                return m_Tags;
            }
        }

        public override string Execute(Station iStation)
        {
            StationWithDatabase<T, V> lStation = iStation as StationWithDatabase<T, V>;

            try
            {
                // If the station is not a StationWithDatabase<T, V>, lStation is null; the
                // exception that follows is caught here like any other and returns the failure
                // text.
                lStation.CreateOrderValuesList(ListName, Tags);
            }
            catch
            {
                return "Faield";
            }
            return "Done.";
        }

        public override bool Verify(Station iStation)
        {
            return true;
        }
    }
}
