/*
 * Setup command that starts, stops or queries data import on one station and answers with a
 * response string, mostly in code|text form. Create passes the query to ParseParameter and wraps
 * any failure as a code 1 response exception. HandleParameter stores the station, group, command
 * and any other values, and Execute then acts on the station found by name.
 */
using System.Collections.Generic;
using System.Globalization;
using ElveRo.PcdWebServerSim.Interfaces;

namespace ElveRo.PcdWebServerSim
{
  internal class SetupCmdImportData : SetupCommand
  {
    public const string Name = "ImportData";
    private string m_Command = "";
    private string m_StationName = "";
    private string m_Group = "";
    private Dictionary<string, string> m_AdditionalParameters = new Dictionary<string, string>();

    #region SetupCommand
    protected override string GetName()
    {
      return Name;
    }

    public override string Execute(IStationContext iStationContext)
    {
      string xResult = "";
      try
      {
        // The station is looked up by its lower-cased name with an empty group; m_Group only
        // appears in the error text.
        IStation xStation = iStationContext.StationList.GetStation(m_StationName, "");
        if (xStation != null)
        {
          switch (m_Command)
          {
            case "START":
              // State is set with false and an empty string before the import is attempted,
              // whether or not it then starts.
              xStation.SetStationState(false, string.Empty);
              bool xOK = xStation.StartImportData(m_AdditionalParameters);
              if (false == xOK)
              {
                xResult = "5|Failed to start data import";
              }
              else
              {
                xResult = "0|Data import started";
              }
              break;
            case "STOP":
              bool xStop = xStation.StopImportData();
              if (xStop)
              {
                xResult = "0|Data import stopped";
              }
              else
              {
                xResult = "6|Failed to stop data import";
              }
              break;
            case "GETSTATE":
              // This reply carries no numeric code, unlike the others.
              xResult = string.Format("State={0}", xStation.ImportDataState);
              break;
            default:
              xResult = string.Format("4|Unknown command: {0}", m_Command);
              break;
          }
        }
        else
        {
          xResult = string.Format("1|Unknown station: {0},{1}", m_StationName, m_Group);
        }
      }
      catch (System.Exception e)
      {
        // Any exception, including one from the station calls, becomes code 3.
        xResult = string.Format("3|Unknown error: {0}", e.Message);
      }
      return xResult;
    }

    public override void HandleParameter(string iName, string iValue)
    {
      string xName = iName.ToUpper();
      switch (xName)
      {
        case "STATION":
          m_StationName = iValue.ToLower(CultureInfo.InvariantCulture);
          break;
        case "GROUP":
          m_Group = iValue.ToLower(CultureInfo.InvariantCulture);
          break;
        case "COMMAND":
          m_Command = iValue.ToUpper();
          break;
        default:
          // Any other parameter goes to StartImportData under its upper-cased name; a repeated
          // name keeps the last value.
          m_AdditionalParameters[xName] = iValue;
          break;
      }
    }

    public override void Create(string iQuery)
    {
      try
      {
        ParseParameter(iQuery);
      }
      catch (System.Exception e)
      {
        ThrowResponseException("1|{0}", e.Message);
      }
    }
    #endregion
  }
}
