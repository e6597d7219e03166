/*
 * Implements request commands for the simulated station's web server. Each command parses a query
 * string in Create, checks itself against a station in Verify and produces the response text in
 * Execute. Execute works only from the state that Create stored, so Create has to run first.
 * CmdSetValues turns 'name=value' pairs into parameters and writes all of them to the station
 * database through one shared collector. CmdReadFile keeps a list name and answers with one
 * 'variable=value' line for each entry of that list. Both generic commands treat the given station
 * as a StationWithDatabase<T, V>.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElveRo.CALLAREL.PcdWebServerSim.Database;

namespace ElveRo.PcdWebServerSim
{
    #region Command
    /// <summary>
    /// base class for class based commands
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// parses request using this command's specific way
        /// </summary>
        /// <param name="iQuery">query string</param>
        public abstract void Create(string iQuery);

        /// <summary>
        /// Supplies the command name that both ThrowResponseException overloads put in front of
        /// every error message.
        /// </summary>
        protected abstract string GetName();
 
        /// <summary>
        /// performs removes part from request and transforms it into answer. 
        /// generalized purposes are realized by the simulation station
        /// Throws EResponseException if anything is wrong
        /// </summary>
        /// <param name="iStation">simulation station</param>
        /// <returns>Response to client command request (response data)</returns>
        public abstract string Execute(Station iStation);

        /// <summary>
        /// Reports whether the command can run against the given station; each subclass decides
        /// what the check covers.
        /// </summary>
        public abstract bool Verify(Station iStation);

        protected void ThrowResponseException(string iMessage, params object[] iArgs)
        {
            // For example, iMessage 'PDP {0} without value' with argument 'abc' becomes 'Command
            // setValues.exe:PDP abc without value'.
            string message = "Command " + GetName() + ":" + string.Format(iMessage, iArgs);
            throw new EResponseException(message);
        }

        protected void ThrowResponseException(Exception iException)
        {
            // Uses the same name prefix as the formatted overload, but the text is the given
            // exception's Message, and only that text is passed on.
            string message = "Command " + GetName() + ":" + iException.Message;
            throw new EResponseException(message);
        }

    }
    #endregion Command


    #region CmdSetValues
    /// <summary>
    /// this is used to set varibale values
    /// QueryString set= <P> <V>&...
    /// </summary>
    public class CmdSetValues<T, V> : Command where T : PDP, new() where V : PDPValue<T>, new()
	{  
		// PublicConst
		///////////////////////////////////////////////////////////
		public const string Name = "setValues.exe";

        protected override string GetName()
        {
            return Name;
        }

		// PublicMembers
		///////////////////////////////////////////////////////////
		private List<PDPParameter<T, V>> m_PDPParameters = new List<PDPParameter<T, V>>();

		// Create
		///////////////////////////////////////////////////////////
		public override void Create(string iQuery)
		{
			string iQuerySplit = iQuery;
            // Splitting on '&' turns 'a=1&b=2' into two parts, and each part is parsed on its own.
            string[] split = iQuerySplit.Split(new char[] { '&' });

			foreach (string queryPart in split)
			{
                // Any failure in one part, whether the throw below or one from the PDPParameter
                // constructor, is swallowed, so that part is left out and the remaining parts are
                // still parsed.
                try
                {
                    // Exactly two pieces are required, so both 'a' (no '=') and 'a=b=c' (two '=')
                    // reach the throw.
                    string[] queryParameter = queryPart.Split(new char[]{'='});
                    if (queryParameter.Length != 2)
                    {
                        ThrowResponseException("PDP {0} without value", queryPart);
                    }

                    // Name and value are percent-decoded only after splitting, so an encoded '&'
                    // or '=' inside them does not disturb the split.
                    PDPParameter<T, V> pdpParameter = new PDPParameter<T, V>(System.Uri.UnescapeDataString(queryParameter[0]), System.Uri.UnescapeDataString(queryParameter[1]));
                    // The list is never cleared, so calling Create twice on one instance keeps the
                    // parameters from the first call as well.
                    m_PDPParameters.Add(pdpParameter);
                }
                catch
                {
                    // ignore wrong parameters
                }
			}
		}

        public List<PDPParameter<T, V>> PDPParameters
        {
            get
            {
                return m_PDPParameters;
            }
        }

		// Execute
		///////////////////////////////////////////////////////////
		public override string Execute(Station iStation)
        {
            // The cast gives a usable station only when the station is a StationWithDatabase with
            // the same T and V.
            StationWithDatabase<T, V> stationWithDatabase = iStation as StationWithDatabase<T, V>;

            // All writes share one collector, and the using block disposes it after the last write
            // or when a write throws.
            using (DelayedSaveCollector collector = new DelayedSaveCollector())
            {
                foreach (PDPParameter<T, V> pdpParameter in m_PDPParameters)
                {
                    // Parameters are written in the order the query listed them; an exception from
                    // WritePDP stops the loop and passes to the caller.
                    stationWithDatabase.Database.WritePDP(pdpParameter.PDP,
                                                          pdpParameter.Value,
                                                          collector);
                }
            } // using Save Collector

            // The reply is a fixed text and does not say how many values were written.
            return "Done.";

		}


		/// <summary>
		/// Accepts every station without any check.
		/// </summary>
		public override bool Verify(Station iStation)
		{
			return true;
		}



	}
	#endregion CmdSetValues

    #region CmdReadFile
    public class CmdReadFile<T, V> : Command where T : PDP, new() where V : PDPValue<T>, new()
    {
        // PublicConst
        ///////////////////////////////////////////////////////////
        public const string Name = "ReadFile.exe";

        /// <summary>
        /// Stays empty until Create stores the decoded query.
        /// </summary>
        private string m_ListName = "";


        protected override string GetName()
        {
            return Name;
        }

        // Create
        ///////////////////////////////////////////////////////////
        public override void Create(string iQuery)
        {
            // The whole decoded query becomes the list name; nothing is split on '&' or '='.
            string Name = System.Uri.UnescapeDataString(iQuery);
            this.m_ListName = Name;
        }

        public string ListName
        {
            get { return m_ListName; }
        }


        // Execute
        ///////////////////////////////////////////////////////////
        public override string Execute(Station iStation)
        {
            StationWithDatabase<T, V> stationWithDatabase = iStation as StationWithDatabase<T, V>;

            // Take all variables from ListName
            List<T> pdpList = stationWithDatabase.GetOrderValueList(m_ListName);

            string response = string.Empty;

            foreach (T p in pdpList)
            {
                // Each entry starts with its PDP's ToString text followed by '='.
                response = response + p + "=";
                // A failed read does not end the response: the exception message takes the place
                // of the value. For example, a three-entry list whose second read fails still
                // gives three lines, and the middle one ends in the error text.
                try
                {
                    V v = stationWithDatabase.Database.ReadPDP(p);
                    response = response + v.ToString() + '\n';
                }
                catch (Exception ex)
                {
                    response = response + ex.Message + '\n';
                }
            }

            // Stays an empty string when the list has no entries.
            return response;
        }

        public override bool Verify(Station iStation)
        {
            StationWithDatabase<T, V> stationWithDatabase = iStation as StationWithDatabase<T, V>;
            // Take all variables from ListName
            List<T> pdpList = stationWithDatabase.GetOrderValueList(m_ListName);
            // Succeeds exactly when GetOrderValueList returns a list for the name, so an empty
            // list still passes.
            return (pdpList != null);
        }

    }


    #endregion CmdReadFile


}
