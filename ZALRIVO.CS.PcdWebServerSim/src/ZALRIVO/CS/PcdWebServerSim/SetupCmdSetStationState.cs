/*
 * Implements the SetStationState setup command. HandleParameter collects the parameters of a setup
 * query into fields. Execute then looks up the named station through the context's station list
 * and passes it the requested active flag and data directory. The outcome comes back as a
 * "code|text" string rather than as an exception.
 */
using System;
using System.Globalization;

namespace ZALRIVO.CS.PcdWebServerSim
{
    class SetupCmdSetStationState : SetupCommand
    {
        public const string Name = "SetStationState";

        protected override string GetName() { return Name; }
        private string m_StationName = "";
        private string m_Group = "";
        private bool m_State = false;
        private string m_DataDir = "";

        /// <summary>
        /// sets the state of the station
        /// </summary>
        /// <param name="iStationContext"></param>
        /// <returns>respons for setup request, code|description</returns>
        public override string Execute(IStationContext iStationContext)
        {
            string res = "";
            try
            {
                // The station name was lowercased in HandleParameter, which matches the invariant
                // lowercasing that StationXML applies to configured station names.
                IStation station = iStationContext.StationList.GetStation(m_StationName, "");
                if (station != null)
                {
                    // m_DataDir is still empty here if the query had no datadir parameter, and the
                    // station receives that empty string as is.
                    station.SetStationState(m_State, m_DataDir);
                    res = "0|Station state successful changed";
                }
                else
                {
                    res = String.Format("1|Unknown station: {0},{1}", m_StationName, m_Group);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the station list lookup, becomes a code-3
                // reply instead of reaching the web handler.
                res = String.Format("3|Unknown error: {0}", e.Message);
            }
            return res;
        }

        public override void HandleParameter(string iName, string iValue)
        {
            // Parameter names are matched case-insensitively through ToUpper. Values keep their
            // case, except station and group, which are lowercased.
            switch (iName.ToUpper())
            {
                case "STATION":
                    m_StationName = iValue.ToLower(CultureInfo.InvariantCulture);
                    break;
                case "GROUP":
                    m_Group = iValue.ToLower(CultureInfo.InvariantCulture);
                    break;
                case "DATADIR":
                    m_DataDir = iValue;
                    break;
                // Only the literals "1" and "0" are accepted; anything else, such as "true" or
                // "on", goes to ThrowResponseException.
                case "STATE":
                    if (iValue == "1") m_State = true;
                    else if (iValue == "0") m_State = false;
                    else ThrowResponseException("invalid setup parameter: {0}={1}", iName, iValue);
                    break;
                default:
                    throw new EResponseException("invalid setup parameter: {0}", iName);
            }
        }

        /// <summary>
        /// possible values:
        /// 1. station={name}
        /// 2. group={group}&station={name}
        /// 3. station={name}&datadir={path}
        /// 4. group={group}&station={name}&datadir={path}
        /// </summary>
        /// <param name="iQuery">query string</param>
        public override void Create(string iQuery)
        {
            try
            {
                ParseParameter(iQuery);
            }
            catch (Exception e)
            {
                // Failures while parsing the query are reported again through
                // ThrowResponseException with a "1|" prefix, so the message uses the same code
                // format as Execute's replies.
                ThrowResponseException("1|{0}", e.Message);
            }
            
        }
    }
}
