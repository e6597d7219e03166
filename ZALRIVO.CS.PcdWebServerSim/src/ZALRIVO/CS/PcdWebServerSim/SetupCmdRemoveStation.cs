/*
 * Removes a station in response to a setup request. HandleParameter takes the station name, group
 * and REMOVEDATADIR flag. Execute looks the station up by name and group and removes it only when
 * it is found, returning coded text: 0 when removed, 1 for an unknown station, 3 on any failure.
 * Create wraps parse errors with code 1.
 */
using System;
using System.Globalization;

namespace ZALRIVO.CS.PcdWebServerSim
{
    class SetupCmdRemoveStation : SetupCommand
    {
        public const string Name = "RemoveStation";

        protected override string GetName()
        {
            return Name;
        }

        private string m_StationName = "";
        private string m_Group = "";
        /// <summary>
        /// Stays false unless REMOVEDATADIR=1 is given.
        /// </summary>
        private bool m_RemoveDataDir;

        public override string Execute(IStationContext iStationContext)
        {
            string lResult = "";

            try
            {
                IStation iStation = iStationContext.StationList.GetStation(m_StationName, m_Group);
                if (iStation != null)
                {
                    iStationContext.StationList.RemoveStation(m_StationName, "", m_RemoveDataDir);
                    lResult = "0|Station successful removed";
                }
                else
                {
                    // If no station exists for this name and group, the reply is code 1 and
                    // nothing is removed.
                    lResult = String.Format("1|Unknown station: {0},{1}", m_StationName, m_Group);
                }
            }
            catch (EResponseException eException)
            {
                lResult = String.Format("3|Directory could not deleted: {0}", eException.Message);
            }
            catch (System.Exception e)
            {
                lResult = String.Format("3|Unknown error: {0}", e.Message);
            }

            return lResult;
        }

        public override void HandleParameter(string iName, string iValue)
        {
            // Parameter names match regardless of case. Name and group are lower-cased with the
            // invariant culture, so the lookup is done in lower case.
            switch (iName.ToUpper())
            {
                case "STATION":
                    m_StationName = iValue.ToLower(CultureInfo.InvariantCulture);
                    break;
                case "GROUP":
                    m_Group = iValue.ToLower(CultureInfo.InvariantCulture);
                    break;
                case "REMOVEDATADIR":
                    // Only the exact strings "1" and "0" are accepted; "true" or "yes" throws.
                    switch (iValue)
                    {
                        case "1":
                            m_RemoveDataDir = true;
                            break;
                        case "0":
                            m_RemoveDataDir = false;
                            break;
                        default:
                            ThrowResponseException("invalid setup parameter: {0}={1}", iName, iValue);
                            break;
                    }
                    break;
                default:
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
