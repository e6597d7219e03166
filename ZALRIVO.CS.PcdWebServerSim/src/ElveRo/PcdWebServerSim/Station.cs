/*
 * Base for a simulated station that answers web commands. The constructor normalises and creates
 * the data directory, then obtains the command factory and loads data through abstract hooks.
 * Requests are vetted by CanHandleCommand and then run by HandleCommand, which builds the command
 * again from the query. SetStationState reloads data on activation and calls Close on
 * deactivation, and at most one data importer runs at a time under its own lock.
 * StationWithDatabase adds a lazily obtained Database and named PDP lists kept under a second
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElveRo.CALLAREL.SBUtils;
using ElveRo.CALLAREL.Core.Interfaces.Logging;
using ElveRo.CALLAREL.Core.Interfaces.WebServer;

namespace ElveRo.PcdWebServerSim
{
    public abstract class Station : IStation
    {
        protected string m_StationName = "";
        protected bool m_Active = true;
        protected string m_DataDir = "";
        protected string m_Group = "";
        protected CommandFactory m_CommandFactory;
        protected IStationContext m_StationContext;
        protected IDataImporter m_DataImporter;
        /// <summary>
        /// Guards m_DataImporter in StartImportData, StopImportData and ImportDataState.
        /// </summary>
        protected object m_SynchObject_DataImporter = new object();

        public event DOnStationChanged OnStationChanged;

        public abstract string GetStationType();
        public abstract void Close();
        protected abstract void LoadData();
        protected abstract CommandFactory GetCommandFactory();

        public string Name
        {
            get
            {
                return m_StationName;
            }
        }

        public bool Active
        {
            get
            {
                return m_Active;
            }
        }

        public string DataDir
        {
            get
            {
                return m_DataDir;
            }
        }

        public string Group
        {
            get
            {
                return m_Group;
            }
            set
            {
                m_Group = value;
            }
        }

        public IStationContext StationContext
        {
            get
            {
                return m_StationContext;
            }

        }

        public Station(IStationContext iStationContext, string iStationName)
            : this(iStationContext, iStationName, "", true)
        {
        }

        public Station(IStationContext iStationContext, string iStationName, bool iActive)
            : this(iStationContext, iStationName, "", iActive)
        {
        }

        public Station(IStationContext iStationContext, string iStationName, string iDataDir)
            : this(iStationContext, iStationName, iDataDir, true)
        {
        }

        public Station(IStationContext iStationContext, string iStationName, string iDataDir, bool iActive)
        {
            m_StationContext = iStationContext;
            // GetCommandFactory and LoadData are virtual calls made from this constructor, so
            // overrides run before any derived constructor body; derived field initializers have
            // already run at that point.
            m_CommandFactory = GetCommandFactory();

            m_Active = iActive;
            m_StationName = iStationName;
            m_DataDir = iDataDir;
            // An empty directory falls back to the current directory, while a null one reaches the
            // separator check below and throws NullReferenceException.
            if (string.Empty == m_DataDir)
            {
                m_DataDir = Directory.GetCurrentDirectory();
            }

            //adapt data dir if needed
            if (string.Empty != m_DataDir && m_DataDir[m_DataDir.Length - 1] != Path.DirectorySeparatorChar)
            {
                m_DataDir += Path.DirectorySeparatorChar;
            }

            //Create data directory if not exists
            try
            {
                if (!Directory.Exists(m_DataDir))
                {
                    Directory.CreateDirectory(m_DataDir);
                }
            }
            catch
            {
                // Any failure to check or create the directory surfaces as this ArgumentException,
                // without the original exception attached.
                throw new ArgumentException(string.Format("DataDir Directory: {0} failed to create directory", m_DataDir));
            }
            // Data is loaded here even when the station starts inactive.
            LoadData();
        }

        protected void DoOnStationChanged()
        {
            if (OnStationChanged != null)
            {
                OnStationChanged(this);
            }
        }

        protected virtual void ReloadData()
        {
            // For StationWithDatabase, Close unloads and clears the blocks, so LoadData can add
            // the same keys again to the same Database.
            Close();
            LoadData();
        }

        protected virtual IDataImporter GetDataImporter(Dictionary<string, string> iParameters)
        {
            // The base returns null, and StartImportData uses the result without a check, so a
            // station that imports data must override this.
            return null;
        }

        public void SetStationState(bool iActive, string iDir)
        {
            bool oldState = m_Active;
            m_Active = iActive;

            // Only changes of state act: inactive to active reloads and raises OnStationChanged,
            // active to inactive closes, and setting the same state does nothing.
            if (!oldState && m_Active)
            {
                Globals.Logger.Log(LogMessageType.Information, string.Format("Reloding Data on Station: {0} and Dir:{1}", Name, iDir));
                // An empty iDir keeps the current directory; a non-empty one is stored as given,
                // without the separator that the constructor appends.
                if (string.Empty != iDir)
                {
                    m_DataDir = iDir;
                }
                ReloadData();
                DoOnStationChanged();
            }
            else if (oldState && !m_Active)
            {
                Close();
            }

        }

        public bool StartImportData(Dictionary<string, string> iParameters)
        {
            bool result = false;
            lock (m_SynchObject_DataImporter)
            {
                // A finished importer is dropped so a new import can start, while an unfinished
                // one makes this call return false without starting anything.
                if (m_DataImporter != null &&
                    m_DataImporter.Finished)
                {
                    m_DataImporter = null;
                }
                if (m_DataImporter == null)
                {
                    m_DataImporter = GetDataImporter(iParameters);
                    m_DataImporter.StartImportData(this, iParameters);
                    result = true;
                } 
            }
            return result;
        }

        public bool StopImportData()
        {
            bool result = false;
            lock (m_SynchObject_DataImporter)
            {
                // Returns true whenever an importer exists, finished or not; the importer is kept
                // so ImportDataState can still report on it.
                if (m_DataImporter != null)
                {
                    m_DataImporter.StopImportData();
                    result = true;
                }
            }
            return result;
        }


        public string ImportDataState
        {
            get
            {
                string result = "";
                lock (m_SynchObject_DataImporter)
                {
                    if (m_DataImporter == null)
                    {
                        result = "Data import not started";
                    }
                    else
                    {
                        result = m_DataImporter.State;
                    }
                }
                return result;
            }
        }

        public virtual RequestHandableResponse CanHandleCommand(string iCommand, string iQuery)
        {
            if (!Active)
            {
                return RequestHandableResponse.NotHandable;
            }
            if (!m_CommandFactory.CommandSupported(iCommand))
            {
                return RequestHandableResponse.NotHandable;
            }

            Command cmd = m_CommandFactory.GetCommand(iCommand);
            try
            {
                // Parsing and Verify run only as a probe, and any exception from them counts as
                // not handable, so a malformed query is declined here.
                cmd.Create(iQuery);
                if (!cmd.Verify(this))
                {
                    return RequestHandableResponse.NotHandable;
                }
            }
            catch
            {
                return RequestHandableResponse.NotHandable;
            }
            return RequestHandableResponse.Handable;

        }

        public virtual string HandleCommand(string iCommand, string iQuery)
        {
            if (!Active)
            {
                // An inactive station answers with this text instead of throwing.
                return "station inactive";
            }
            // The support and Verify checks are not repeated here, and exceptions from Create or
            // Execute propagate to the caller.
            Command cmd = m_CommandFactory.GetCommand(iCommand);
            cmd.Create(iQuery);
            return cmd.Execute(this);
        }
    }

    public abstract class StationWithDatabase<T, V> : Station
        where T : PDP, new()
        where V : PDPValue<T>, new()
    {
        /// <summary>
        /// The null initializer runs before the base constructor, so it does not erase the instance
        /// that LoadData stores during that constructor.
        /// </summary>
        protected Database<T, V> m_Database = null;

        public abstract Database<T, V> GetDatabase();

 

        public Database<T, V> Database
        {
            get
            {
                return m_Database;
            }
        }

        /// <summary>
        /// Named PDP lists shared across requests; every access takes m_SynchObj.
        /// </summary>
        protected Dictionary<string, List<T>> m_OrderValueLists = new Dictionary<string, List<T>>();
        protected object m_SynchObj = new object();

        public StationWithDatabase(IStationContext iStationContext, string iStationName)
            : base(iStationContext, iStationName)
        {
        }

        public StationWithDatabase(IStationContext iStationContext, string iStationName, bool iActive)
            : base(iStationContext, iStationName, iActive)
        {
        }

        public StationWithDatabase(IStationContext iStationContext, string iStationName, string iDataDir)
            : base(iStationContext, iStationName, iDataDir)
        {
        }

        public StationWithDatabase(IStationContext iStationContext, string iStationName, string iDataDir, bool iActive)
            : base(iStationContext, iStationName, iDataDir, iActive)
        {
        }


        protected override void LoadData()
        {
            // GetDatabase is called only while no instance exists, so reloads reuse the same
            // Database; if it returns null, nothing loads and Database stays null.
            if (m_Database == null)
            {
                m_Database = GetDatabase();
            }
            if (m_Database != null)
            {
                m_Database.Load(this.DataDir);
            }
        }

        public virtual void CreateOrderValuesList(string iListName, List<T> iList)
        {
            try
            {
                lock (m_SynchObj)
                {
                    // An existing list with the same name is replaced, not merged.
                    if (m_OrderValueLists.ContainsKey(iListName))
                    {
                        m_OrderValueLists.Remove(iListName);
                    }
                    m_OrderValueLists.Add(iListName, iList);
                }
            }
            catch (Exception)
            {
                // The failure is only logged, so the caller gets no sign that the list was not
                // stored.
                Globals.Logger.Log(LogMessageType.Error, "Failed to created OrderValueList {0}", iListName);
            }
        }

        public virtual List<T> GetOrderValueList(string iListName)
        {
            lock (m_SynchObj)
            {
                List<T> result = null;
                // A missing name yields null; the stored list object itself is returned and can be
                // used outside the lock.
                m_OrderValueLists.TryGetValue(iListName, out result);
                return result;
            }
        }

        public override void Close()
        {
            if (this.m_Database != null)
            {
                // Unloads the blocks but keeps the m_Database instance for the next LoadData.
                this.m_Database.UnLoad();
            }
        }

    }
}
