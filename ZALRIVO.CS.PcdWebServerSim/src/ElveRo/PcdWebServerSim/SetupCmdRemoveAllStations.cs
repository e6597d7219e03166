/*
 * Setup command that removes every station from the station list, optionally with their data
 * directories, and reports the result as a code|text string, with code 3 for any exception.
 */
using System;

using ElveRo.PcdWebServerSim.Interfaces;

namespace ElveRo.PcdWebServerSim
{
  internal class SetupCmdRemoveAllStations : SetupCommand
  {
    public const string Name = "RemoveAllStations";
    private bool m_RemoveDataDirs = false;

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
        iStationContext.StationList.RemoveAllStations(m_RemoveDataDirs);
        xResult = "0|All stations successful removed";
      }
      catch (Exception e)
      {
        xResult = string.Format("3|Unknown error: {0}", e.Message);
      }
      return xResult;
    }

    public override void HandleParameter(string iName, string iValue)
    {
      string xName = iName.ToUpper();
      switch (xName)
      {
        case "REMOVEDATADIRS":
          // Only "1" and "0" are accepted; any other value, or any parameter name other than
          // REMOVEDATADIRS, raises a response exception, and without the parameter the flag stays
          // false.
          if (iValue == "1")
          {
            m_RemoveDataDirs = true;
          }
          else if (iValue == "0")
          {
            m_RemoveDataDirs = false;
          }
          else
          {
            ThrowResponseException("invalid setup parameter: {0}={1}", iName, iValue);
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
        // Any parse failure is rethrown as a response exception prefixed with code 1.
        ThrowResponseException("1|{0}", e.Message);
      }
    }
    #endregion
  }
}
