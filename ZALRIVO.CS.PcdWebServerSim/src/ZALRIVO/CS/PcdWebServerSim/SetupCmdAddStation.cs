/*
 * Adds a station in response to a setup request. Create parses the query with the inherited
 * ParseParameter, and HandleParameter keeps the recognised station name, group, data directory and
 * type. Execute builds a station of the matching type, registers it with the context's station
 * list and returns coded text: 0 for success, 1 for an unsupported type, 2 for an
 * ArgumentException and 3 for any other error. Parse failures in Create also carry code 1.
 */
using System;
using System.Globalization;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class SetupCmdAddStation : SetupCommand
    {
        public const string Name = "AddStation";

        protected override string GetName()
        {
            return Name;
        }

        private string m_StationName = "";
        private string m_Group = "";
        private string m_DataDir = "";
        private string m_Type = "";

        public override string Execute(IStationContext iStationContext)
        {
            string lResult;

            try
            {
                // m_Type holds the upper-cased TYPE value; an empty or unmatched type reaches the
                // default branch and returns code 1 without creating anything.
                switch (m_Type)
                {
                    case xx7.StationXx7.StationType:
                        {
                            string lDir = m_DataDir;
                            // Without a DATADIR parameter, the directory is the station list's
                            // default for this station name.
                            if (string.Empty == lDir)
                            {
                                lDir = iStationContext.StationList.GetDefaultDir(m_StationName);
                            }

                            Station lStation = new xx7.StationXx7(iStationContext, m_StationName, lDir);
                            lStation.Group = m_Group;
                            iStationContext.StationList.AddStation(lStation, true);
                            lResult = "0|Station successful added";
                        }
                        break;
                    case classic.StationClassic.StationType:
                        {
                            string lDir = m_DataDir;
                            if (string.Empty == lDir)
                            {
                                lDir = iStationContext.StationList.GetDefaultDir(m_StationName);
                            }

                            Station lStation = new classic.StationClassic(iStationContext, m_StationName, lDir);
                            lStation.Group = m_Group;
                            iStationContext.StationList.AddStation(lStation, true);
                            lResult = "0|Station successful added";
                        }
                        break;
                    default:
                        lResult = "1|Unsupported station type";
                        break;
                }
            }
            catch (ArgumentException ae)
            {
                lResult = string.Format(
                    "2|Station error on AddStation Request {0},{1} with Message: {2}",
                    m_StationName, m_Group, ae.Message);
            }
            catch (Exception e)
            {
                lResult = string.Format(
                    "3|Unknown error: {0}", e.Message);
            }

            return lResult;
        }

        public override void HandleParameter(string iName, string iValue)
        {
            // Parameter names match regardless of case. Station and group are lower-cased with the
            // invariant culture, so "Plc1" is stored as "plc1", while DATADIR keeps its case.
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
                case "TYPE":
                    m_Type = iValue.ToUpper(CultureInfo.InvariantCulture);
                    break;
                default:
                    // Any other parameter name throws.
                    ThrowResponseException("unknown setup parameter: {0}", iName);
                    break;
            }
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
