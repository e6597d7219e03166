using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElveRo.CALLAREL.SBUtils;
using ElveRo.CALLAREL.Core.Interfaces.Logging;

namespace ElveRo.PcdWebServerSim
{
	/// <summary>
	/// uebernimmt das Management der Stationen.
	/// 
	/// die StationList uebernimmt das Management der Stationen.
	/// </summary>
	public class StationList: IStationList
	{
		private PcdWebServerSimMemento m_Settings;
		private IStationContext m_StationContext;


		public PcdWebServerSimMemento Settings { get {return m_Settings;} }


        // all members initialized before the constructor has run

        // SetupCommandFactory for handling setup commands
		SetupCommandFactory m_SetupCommandFactory = new SetupCommandFactory();

        Dictionary<string, IStation> m_Stations = new Dictionary<string, ElveRo.PcdWebServerSim.IStation>();

        // object used to synchronize access to List
        private object m_SynchObj = new Object();


        public StationList(PcdWebServerSimMemento iSettings, IStationContext iStationContext)
        {
            // store the context tha will be given to new stations
            m_StationContext = iStationContext;
            m_Settings = iSettings;
                     
            // Loading runs under the same lock that every later list operation takes.
            lock(m_SynchObj)
            {
                LoadStationList();
                Globals.Logger.Log(LogMessageType.VERBOSE, String.Format("StationList Constructor finished"));
            }
        }

        #region Event handling

        /// <summary>
        /// Writes the changed station's name, active flag and data dir back into the settings. A
        /// null station is ignored, and a failed update is only logged, never thrown.
        /// </summary>
        protected virtual void OnStationChanged(Station iStation)
        {
            if (iStation == null)
            {
                return;
            }
            bool success = m_Settings.UpdateStation(iStation.Name,
                                                    iStation.Active,
                                                    iStation.DataDir);
            if (!success)
            {
                Globals.Logger.Log(LogMessageType.ERROR, String.Format("failed to update station state (name:{0}, active:{1}, data dir:{2})", iStation.Name, iStation.Active, iStation.DataDir));
    		}
        }

        #endregion Event handling


        protected void LoadStationList()
        {
            // read stations
            // for all stations of the (CLASSIC || XX7 format) list do
            //      create new station with configured values
            //      additionally we need the station context for the new station
            //      store them in station list

            // use try and catch to be able to log a exception that occurred during loading
            // if catched the WebConnect using this DN will just continue running without any station or the already filled
            // (and used) stations
            try
            {
                // read all configured stations from xml and add them to the station list 
                StationXML[] stationXml = m_Settings.GetStations();
                foreach (StationXML stationConfig in stationXml)
                {
                    // Only the exact, case-sensitive types "XX7" and "CLASSIC" create a station;
                    // any other type is skipped without a log entry.
                    switch (stationConfig.Type)
                    {
                        case "XX7":
                            // False because these stations were just read from the settings, so
                            // writing them back is not needed.
                            AddStation(new xx7.StationXx7(m_StationContext, stationConfig.Name, stationConfig.DataDir, stationConfig.Active), false);
                            break;

                        case "CLASSIC":
                            AddStation(new classic.StationClassic(m_StationContext, stationConfig.Name, stationConfig.DataDir, stationConfig.Active), false);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Loading stops at the first exception, but stations added before it stay in the
                // list.
                Globals.Logger.Log(LogMessageType.ERROR, String.Format("exception catched while reading configuration.xml with message: {0}", exception.Message));
            }
        }



        #region StationList management

        void IStationList.RemoveAllStations(bool iRemoveDataDir)
        {
            lock (m_SynchObj)
            {
                // Entries are cast to Station, so every value stored in the dictionary must derive
                // from Station.
                foreach (Station iterStation in m_Stations.Values)
                {
                    iterStation.Close();

                    if (iRemoveDataDir)
                    {
                        try
                        {
                            System.IO.DirectoryInfo iDelDir = new System.IO.DirectoryInfo(iterStation.DataDir);
                            iDelDir.Delete(true);
                        }
                        catch
                        {
                            // Any deletion error becomes an EResponseException with this fixed
                            // message.
                            throw new EResponseException("exception while deleting data directory");
                        }

                        // is directory really deleted (and the set of datafiles in it)
                        System.IO.DirectoryInfo iTestDir = new System.IO.DirectoryInfo(iterStation.DataDir);
                        if (iTestDir.Exists)
                        {
                            throw new EResponseException("Directory could not deleted");
                        }
                    }
                }
                // Reached only if every station closed and, when requested, every directory was
                // removed. After a throw, the stations already closed stay in both the list and
                // the settings.
                m_Stations.Clear();
                m_Settings.RemoveAllStations();
            }
        }
        
        /// <summary>
        ///  adds given station to stations list if a station with the same name does not exists already
        ///  throws exception if a station with the same name exists already. 
        /// </summary>
        /// <param name="iStation">Station to add</param>
        public void 
		AddStation(IStation iStation, bool iUpdateXmlConfiguration)
		{
            lock (m_SynchObj)
            {
                // look up in Stations whether a station with that name does exist already. If not add it.
                if (!m_Stations.ContainsKey(iStation.Name))
                {
                    // The name is the key, compared case-sensitively, so "A" and "a" can both
                    // exist.
                    m_Stations.Add(iStation.Name, iStation);

                    if (iUpdateXmlConfiguration)
                    {
                        // The settings change only when the station was really added; a duplicate
                        // throws before touching them.
                        m_Settings.AddStation(iStation.Name, iStation.DataDir, iStation.Active, iStation.GetStationType());
                    }

                    //add the "OnStationChanged" event handler to the new object
                    iStation.OnStationChanged += new DOnStationChanged(OnStationChanged);
				}
				else
				{	//throw the exception for CLI handling
					throw new EResponseException("Station with the same name already exists");
				}
			}
		}


		/// <summary>
		/// removes station with the given name from the stations list and does close the station before.
		/// throws exception if station is not existing
		/// </summary>
		/// <param name="iName"></param>
        void IStationList.RemoveStation(string iName, string iGroup, bool iRemoveDataDir)
        {
            IStation rmStation;

            lock (m_SynchObj)
            {
                if (m_Stations.TryGetValue(iName, out rmStation))
                {
                    // Let station cleanup

                    rmStation.Close();

                    // A failed delete throws after Close, leaving the station closed but still
                    // listed and configured.
                    if (iRemoveDataDir)
                    {
                        try
                        {
                            System.IO.DirectoryInfo iDelDir = new System.IO.DirectoryInfo(rmStation.DataDir);
                            iDelDir.Delete(true);
                        }
                        catch
                        {
                            throw new EResponseException("exception while deleting data directory");
                        }

                        // is directory really deleted (and the set of datafiles in it)
                        System.IO.DirectoryInfo iTestDir = new System.IO.DirectoryInfo(rmStation.DataDir);
                        if (iTestDir.Exists)
                        {
                            throw new EResponseException("Directory could not deleted");
                        }
                    }

                    // all cleared, really remove Station
                    m_Stations.Remove(iName);
                    // Runs only after close and any directory removal succeeded, so list and
                    // settings stay consistent.
                    m_Settings.RemoveStation(iName);
				}
				else
				{	//throw the exception for CLI handling
					throw new EResponseException("unknown station name");
				}
			}
		}

		#endregion StationList management


        IStation IStationList.GetStation(string iName, string iGroup)
		{
            IStation station;

            lock (m_SynchObj)
            {
                if (!m_Stations.TryGetValue(iName, out station))
                {
                    // no station with that name exists
                    throw new EResponseException("unknown station name");
                }
            }
            // The reference stays usable even if the station is removed after the lock is
            // released.
            return station;
		}

        // returns all stations, e.g. for building the HTML station list
        List<IStation> IStationList.GetStations()
		{
            // Returns a copy, so callers can iterate it without holding the lock.
            List<IStation> slist = new List<IStation>();

            lock(m_SynchObj)
            {
                foreach (Station station in m_Stations.Values)
                {
                    slist.Add(station);
                }
            }
            return slist;
		}

		// returns the default directory for the given station name
        string IStationList.GetDefaultDir(string iStationName)
		{
            // DefaultDir must end with a separator, since none is added here. With "base/" and
            // '/': name "S1" gives "base/S1/sim/", and an empty name gives "base/sim/". A null
            // name throws.
            return (iStationName.Length > 0 ? m_Settings.DefaultDir + iStationName + System.IO.Path.DirectorySeparatorChar + "sim" + System.IO.Path.DirectorySeparatorChar : m_Settings.DefaultDir + "sim" + System.IO.Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// nur für xxsim problem
		/// dabei wird bei jedem open ein command-objekt aus der factory geholt. dieses kann dann verwendet werden, 
		/// um die request zu kapseln
		/// </summary>
		/// <param name="iCommand"></param>
		/// <returns></returns>
        string IStationList.HandleSetupCommand(string iCommand, string iQuery)
		{
            SetupCommand setupCommand;
            string result;
            // Getting, creating and executing the command all hold the list lock, so setup
            // commands never overlap each other or list changes.
            lock (m_SynchObj)
            {
			    setupCommand = m_SetupCommandFactory.GetCommand(iCommand);
			    setupCommand.Create(iQuery);
                result = setupCommand.Execute(m_StationContext);
            }
            return result;
		}



    }
}
