/*
 * Keeps the simulator's stations in a dictionary keyed by name and mirrors additions, removals and
 * state changes into the settings memento, which the code's comments tie to configuration.xml. The
 * constructor fills the dictionary from the stored settings. AddStation subscribes
 * OnStationChanged on each station, so later changes to its active flag or data directory are
 * written back. Every list operation locks m_SynchObj, and HandleSetupCommand runs a whole setup
 * command inside that lock. Commands such as SetStationState call back into GetStation on the same
 * thread, which works because a C# lock is reentrant for the thread that owns it.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.CS.Core.Interfaces.Logger;
using System.IO;
using ZALRIVO.CS.SBUtils;
using ZALRIVO.CS.PcdWebServerSim.classic;
using ZALRIVO.CS.PcdWebServerSim.xx7;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class StationList : IStationList
    {
        /// <summary>
        /// One factory serves the list's whole lifetime; it maps setup command names to the command
        /// types registered in its constructor.
        /// </summary>
        readonly private SetupCommandFactory m_SetupCommandFactory = new SetupCommandFactory();
        /// <summary>
        /// Keys are the stations' Name values. The default comparer is ordinal and case-sensitive,
        /// so callers lowercase names before looking them up.
        /// </summary>
        readonly private Dictionary<string, IStation> m_Stations = new Dictionary<string, IStation>();
        private PcdWebServerSimMemento m_Settings = null;        
        readonly private object m_SynchObj = new object(); // synchronize access to list of stations
        /// <summary>
        /// This context is handed to every station and setup command so they can reach the loader,
        /// the log source and this list.
        /// </summary>
        private IStationContext m_StationContext = null;

        public PcdWebServerSimMemento Settings { get { return m_Settings; } }

        public StationList(PcdWebServerSimMemento iSettings, IStationContext iStationContext)
        {
            m_StationContext = iStationContext;
            m_Settings = iSettings;
            // lock access for other threads
            lock (m_SynchObj)
            {
                LoadStationList();
                Globals.Logger.Log(LogMessageType.Debug, String.Format("StationList Constructor finished"));
            }
        }

        /// <summary>
        /// Writes the station's current name, active flag and data directory to the settings. A
        /// false return is only logged, so the in-memory station and the stored entry can differ
        /// afterwards.
        /// </summary>
        protected virtual void OnStationChanged(Station iStation)
        {
            if (iStation == null)
            {
                return;
            }

            // update in configuration.xml
            bool success = m_Settings.UpdateStation(iStation.Name, iStation.Active, iStation.DataDir);
            if (!success)
            {
                // this should not happen
                Globals.Logger.Log(LogMessageType.DebugError, String.Format("failed to update station state (name:{0}, active:{1}, data dir:{2})",
                    iStation.Name, iStation.Active, iStation.DataDir));
            }
        }
        
        protected void LoadStationList()
        {
            // read all informations for stations from configuration.xml
            try
            {
                StationXML[] pcdStations = m_Settings.GetStations();

                foreach (StationXML station in pcdStations)
                {
                    // Only the two known type strings are turned into station objects; entries
                    // with any other Type are skipped without a message. AddStation gets false
                    // because these entries are already in the settings.
                    switch (station.Type)
                    {
                        case StationXx7.StationType:
                            AddStation(new StationXx7(this.m_StationContext, station.Name, station.DataDir, station.Active), false);
                            break;
                        case StationClassic.StationType:
                            AddStation(new StationClassic(this.m_StationContext, station.Name, station.DataDir, station.Active), false);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops loading at that point. Stations added before it stay in the
                // list, and the constructor still completes.
                Globals.Logger.Log(LogMessageType.DebugError, String.Format("exception catched while reading configuration.xml with message: {0}", e.Message));
            }
        }

        void IStationList.RemoveAllStations(bool iRemoveDataDir)
        {
            // lock access for other threads
            lock (m_SynchObj)
            {
                // Each station is closed before its directory is deleted. The dictionary and the
                // settings are cleared only after the loop ends, so an exception from a deletion
                // leaves every entry in place, including stations that were already closed.
                foreach (Station station in m_Stations.Values)
                {
                    station.Close();

                    if (iRemoveDataDir)
                    {
                        // delete all data in data directory
                        try
                        {
                            DirectoryInfo pPath = new DirectoryInfo(station.DataDir);
                            pPath.Delete(true);
                        }
                        catch
                        {
                            throw new EResponseException("exception while deleting data directory");
                        }
                        // A fresh DirectoryInfo re-reads the path to confirm that the directory is
                        // really gone after Delete(true).
                        DirectoryInfo pPathToTest = new DirectoryInfo(station.DataDir);
                        if (pPathToTest.Exists)
                        {
                            throw new EResponseException("Directory could not deleted");
                        }
                    }
                }
                m_Stations.Clear();
                m_Settings.RemoveAllStations();
            }
        }

        #region IStationList Members
        public void AddStation(IStation iStation, bool iUpdateXmlConfiguration)
        {
            // lock access for other threads
            lock (m_SynchObj)
            {
                // A duplicate name throws, and the new station is then neither stored nor
                // subscribed.
                if (!m_Stations.ContainsKey(iStation.Name))
                {
                    m_Stations.Add(iStation.Name, iStation);
                    if (iUpdateXmlConfiguration)
                    {
                        // The station is written to the settings only on request, which keeps
                        // LoadStationList from adding duplicates of entries it has just read.
                        m_Settings.AddStation(iStation.Name, iStation.DataDir, iStation.Active, iStation.GetStationType());
                    }
                    // The change handler is attached only after a successful add, so change events
                    // are persisted only for stations in the list.
                    iStation.OnStationChanged += new DOnStationChanged(OnStationChanged);
                }
                else
                {
                    throw new EResponseException("Station with the same name already exists");
                }
            }
        }

        void IStationList.RemoveStation(string iName, string iGroup, bool iRemoveDataDir)
        {
            // lock access for other threads
            lock (m_SynchObj)
            {
                IStation station;
                if (m_Stations.TryGetValue(iName, out station))
                {
                    // Follows the same close-then-delete order as RemoveAllStations. The station
                    // leaves the dictionary and the settings only after the directory step
                    // succeeds.
                    station.Close();

                    if (iRemoveDataDir)
                    {
                        // delete all data in data directory
                        try
                        {
                            DirectoryInfo pPath = new DirectoryInfo(station.DataDir);
                            pPath.Delete(true);
                        }
                        catch
                        {
                            throw new EResponseException("exception while deleting data directory");
                        }
                        DirectoryInfo pPathToTest = new DirectoryInfo(station.DataDir);
                        if (pPathToTest.Exists)
                        {
                            throw new EResponseException("Directory could not deleted");
                        }
                    }
                    m_Stations.Remove(iName);
                    m_Settings.RemoveStation(iName);
                }
                else
                {
                    throw new EResponseException("unknown station name");
                }
            }
        }

        IStation IStationList.GetStation(string iName, string iGroup)
        {
            IStation station;
            // lock access for other threads
            lock (m_SynchObj)
            {
                // An unknown name throws instead of returning null.
                if (!m_Stations.TryGetValue(iName, out station))
                {
                    throw new EResponseException("unknown station name");
                }
            }
            return station;
        }
      
        List<IStation> IStationList.GetStations()
        {
            // Returns a new list filled under the lock, so callers can iterate it while other
            // threads change the dictionary.
            List<IStation> stations = new List<IStation>();
            // lock access for other threads
            lock (m_SynchObj)
            {
                foreach (Station station in m_Stations.Values)
                {
                    stations.Add(station);
                }
            }
            return stations;
        }
        /// <summary>
        /// Builds the default simulation directory by plain string concatenation, with no separator
        /// inserted after DefaultDir. With name "pcd1" on a '/' platform the result is DefaultDir +
        /// "pcd1/sim/"; with an empty name it is DefaultDir + "sim/".
        /// </summary>
        string IStationList.GetDefaultDir(string iStationName)
        {
            string SimPath = null;
            if (iStationName.Length > 0)
            {
                SimPath = m_Settings.DefaultDir + iStationName + Path.DirectorySeparatorChar+"sim" + Path.DirectorySeparatorChar;
            }
            else
            {
                SimPath = m_Settings.DefaultDir +"sim"+Path.DirectorySeparatorChar;
            }
            return SimPath;
        }
        string IStationList.HandleSetupCommand(string iCommand, string iQuery)
        {
            // lock access for other threads
            lock (m_SynchObj)
            {
                // The command is created and run under the list lock, so setup commands from
                // different requests run one at a time against the list.
                SetupCommand cmd = m_SetupCommandFactory.GetCommand(iCommand);
                cmd.Create(iQuery);
                return cmd.Execute(m_StationContext);
            }
        }
        #endregion
    }
}
