/*
 * Lists all stations as a text reply: a count line, then one line per station giving name, group,
 * type, active flag and data directory separated by '|'.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim
{
    class SetupCmdGetStations : SetupCommand
    {
        public const string Name = "GetStations";

        protected override string GetName()
        {
            return Name;
        }

        public override string Execute(IStationContext iStationContext)
        {
            string lResult = "";
            try
            {
                List<IStation> lStationList = iStationContext.StationList.GetStations();

                lResult = "NumberOfStations=" + lStationList.Count.ToString() + '\n';

                // One active station gives "NumberOfStations=1\nplc1|grp|T|1|dir\n"; an inactive
                // station shows 0, and any error replaces the whole reply with code 3.
                foreach (Station i in lStationList)
                {
                    string state = i.Active ? "1" : "0";
                    lResult += i.Name + "|" + i.Group + "|" + i.GetStationType() + "|" + state + "|" + i.DataDir + '\n';
                }
            }
            catch (Exception e)
            {
                lResult = string.Format(
                    "3|Unknown error: {0}", e.Message);
            }

            return lResult;
        }

        /// <summary>
        /// No parameter is used, so every name and value is ignored.
        /// </summary>
        public override void HandleParameter(string iName, string iValue)
        {
        }

        public override void Create(string iQuery)
        {
            try
            {
                ParseParameter(iQuery);
            }
            catch (Exception e)
            {
                ThrowResponseException("1|{0}", e.Message);
            }
        }
    }
}
