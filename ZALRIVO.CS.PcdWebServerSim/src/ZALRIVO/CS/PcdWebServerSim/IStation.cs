/*
 * Declares the contracts for simulated stations: each IStation reaches an IStationContext, whose
 * StationList holds IStation instances, so a station can reach its peers through the list that
 * contains it. The list identifies a station by name together with group, since its lookup and
 * removal methods take both. Commands arrive as a command string plus a query string, are checked
 * through CanHandleCommand and are answered as text by HandleCommand.
 */
using System.Collections.Generic;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.WebServer;

namespace ZALRIVO.CS.PcdWebServerSim {

    #region IStation
    public interface IStation {
        event DOnStationChanged OnStationChanged;

        //Station information
        string Name { get; }
        bool Active { get; }
        string DataDir { get; }
        string Group { get; }
        IStationContext StationContext { get; }

        /// <summary>
        /// Sets the active flag and the data directory in one call, matching the Active and DataDir
        /// properties.
        /// </summary>
        void SetStationState(bool iActive, string iDir);
        bool StartImportData(Dictionary<string, string> iParameters); 
        bool StopImportData();
        string ImportDataState { get; }
        RequestHandableResponse CanHandleCommand(string iCommand, string iQuery);
        string  HandleCommand(string iCommand, string iQuery);
        string GetStationType();
        void Close();
    }
    #endregion

    #region IStationContext
    public interface IStationContext {
        ILoader Loader { get; }
        ILogSource LogSource { get; }
        IStationList StationList {get; }

        void Log(LogMessageType type, string fmtMsg, params object[] objects);
    }
    #endregion

    #region IStationList
    public interface IStationList {
        void AddStation(IStation iStation, bool iUpdateXMLConfiguration);
        void RemoveStation(string iName, string iGroup, bool iRemoveDataDir);
        void RemoveAllStations(bool iRemoveDataDir);
        IStation GetStation(string iName, string iGroup);
        List<IStation> GetStations();
        string GetDefaultDir(string iStationName);
        string HandleSetupCommand(string iCommand, string iQuery);
    }
    #endregion

}
