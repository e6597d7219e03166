/*
 * Base for a simulated station that owns a data directory, a command factory and an optional data
 * importer, and answers web requests by turning a command name and query into a Command object.
 * The constructor settles the data directory, creates it if needed and calls LoadData, so a
 * station is loaded as soon as it exists. SetStationState later closes it or reloads it.
 * CanHandleCommand parses and verifies a request without throwing, while HandleCommand parses it
 * again and executes it. Import calls share one lock, and a new importer is made only when none
 * exists or the last one has finished.
 */
using ZALRIVO.CS.Core.Interfaces.WebServer;
using System;
using System.Collections.Generic;
using System.IO;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.SBUtils;

namespace ZALRIVO.CS.PcdWebServerSim
{

  public abstract class Station : IStation
  {
    public event DOnStationChanged OnStationChanged;

    public abstract string GetStationType();
    public string Name
    {
      get { return m_StationName; }
    }
    public bool Active
    {
      get { return m_Active; }
    }
    public string DataDir
    {
      get { return m_DataDir; }
    }
    public string Group
    {
      get { return m_Group; }
      set { m_Group = value; }
    }
    public IStationContext StationContext
    {
      get { return m_StationContext; }
    }

    public Station(IStationContext iStationContext, string iStationName)
      : this(iStationContext, iStationName, string.Empty, true)
    { }
    public Station(IStationContext iStationContext, string iStationName, bool iActive)
      : this(iStationContext, iStationName, string.Empty, iActive)
    { }
    public Station(IStationContext iStationContext, string iStationName, string iDataDir)
      : this(iStationContext, iStationName, iDataDir, true)
    { }


    protected string m_StationName = string.Empty;
    protected bool m_Active = true;
    protected string m_DataDir = string.Empty;
    protected string m_Group = string.Empty;

    protected CommandFactory m_CommandFactory;
    protected IStationContext m_StationContext;
    protected IDataImporter m_DataImporter;

    /// <summary>
    /// GetCommandFactory and LoadData are called from this constructor, so overrides run before any
    /// derived constructor body and can rely only on fields set here or by field initialisers. An
    /// empty iDataDir becomes the current directory, and a trailing separator is added, so "data"
    /// becomes "data/" on Unix. A directory that cannot be created turns into an ArgumentException.
    /// </summary>
    public Station(IStationContext iStationContext, string iStationName, string iDataDir, bool iActive)
    {
      m_StationContext = iStationContext;
      m_CommandFactory = GetCommandFactory();
      m_Active = iActive;

      m_StationName = iStationName;
      m_DataDir = iDataDir;
      if (string.Empty == m_DataDir)
        m_DataDir = Directory.GetCurrentDirectory();

      if (string.Empty != m_DataDir) // if puste to current dir ...
      {
        if (m_DataDir[m_DataDir.Length - 1] != Path.DirectorySeparatorChar)
          m_DataDir = m_DataDir + Path.DirectorySeparatorChar;
      }

      // try create dir if not exists...
      try
      {
        if (!Directory.Exists(m_DataDir))
        {
          Directory.CreateDirectory(m_DataDir); // jak bledny to exception ...
        }
      }
      catch
      {
        throw new ArgumentException(string.Format("DataDir Directory: {0} failed to create directory", m_DataDir));
      }

      LoadData();
    }

    #region event helper methods
    protected void DoOnStationChanged()
    {
      if (OnStationChanged != null)
        OnStationChanged(this);
    }
    #endregion event helper methods
    #region Object Management
    /// <summary>
    /// Close runs before LoadData so the reload starts from released data; SetStationState calls
    /// this after it may have changed m_DataDir.
    /// </summary>
    protected virtual void ReloadData()
    {
      Close();
      LoadData();
    }

    public abstract void Close();
    protected abstract void LoadData();
    protected abstract CommandFactory GetCommandFactory();
    #endregion Object Management
    protected virtual IDataImporter GetDataImporter(Dictionary<string, string> iParameters)
    {
      return null;
    }
    #region IStation
    /// <summary>
    /// Only a change of state acts. Going from inactive to active takes iDir as the new data
    /// directory when it is not empty, reloads and raises OnStationChanged. Going from active to
    /// inactive only closes. Setting the same state again does nothing.
    /// </summary>
    public void SetStationState(bool iActive, string iDir)
    {
      bool oldActive = m_Active;
      m_Active = iActive;

      if (!oldActive && m_Active)
      {
        Globals.Logger.Log(LogMessageType.EStationAdministration, string.Format("Reloding Data on Station: {0} and Dir:{1}", Name, iDir));

        if (string.Empty != iDir)
        {
          m_DataDir = iDir;
        }
        ReloadData();
        DoOnStationChanged();
      }
      else if (oldActive && !m_Active)
      {
        Close();
      }
    }

    /// <summary>
    /// Guards m_DataImporter for StartImportData, StopImportData and ImportDataState.
    /// </summary>
    protected object m_SynchObject_DataImporter = new object();

    /// <summary>
    /// Returns true only when a new importer was started; while an existing importer has not
    /// reported Finished, the call returns false. A finished importer is dropped first so a new run
    /// can start. The base GetDataImporter returns null, so importing needs a subclass that
    /// overrides it.
    /// </summary>
    public bool StartImportData(Dictionary<string, string> iParameters)
    {
      bool result = false;
      lock (m_SynchObject_DataImporter)
      {
        if (null != m_DataImporter && m_DataImporter.Finished)
        {
          m_DataImporter = null;
        }
        if (null == m_DataImporter)
        {
          m_DataImporter = GetDataImporter(iParameters);
          m_DataImporter.StartImportData(this, iParameters);
          result = true;
        }
      }
      return result;
    }
    /// <summary>
    /// Asks the current importer to stop but keeps it, so ImportDataState still reports its state
    /// and StartImportData waits until it is Finished.
    /// </summary>
    public bool StopImportData()
    {
      lock (m_SynchObject_DataImporter)
      {
        if (null != m_DataImporter)
        {
          m_DataImporter.StopImportData();
          return true;
        }
      }
      return false;
    }
    public string ImportDataState
    {
      get
      {
        lock (m_SynchObject_DataImporter)
        {
          if (null == m_DataImporter)
          {
            return "Data import not started";
          }
          return m_DataImporter.State;
        }
      }
    }

    /// <summary>
    /// Builds a fresh command for the name, lets it parse the query and checks it against this
    /// station. A parse or verify exception is swallowed and answered as NO, and so are an inactive
    /// station and an unknown command name.
    /// </summary>
    public virtual RequestHandableResponse CanHandleCommand(string iCommand, string iQuery)
    {
      if (!Active)
        return RequestHandableResponse.NO;

      if (!m_CommandFactory.CommandSupported(iCommand))
        return RequestHandableResponse.NO;

      Command cmd = m_CommandFactory.GetCommand(iCommand);

      try
      {
        cmd.Create(iQuery);
        if (!cmd.Verify(this))
        {
          return RequestHandableResponse.NO;
        }
      }
      catch
      {
        return RequestHandableResponse.NO;
      }

      return RequestHandableResponse.YES;
    }

    /// <summary>
    /// Parses the query again into a new command and runs it; unlike in CanHandleCommand,
    /// exceptions from GetCommand, Create or Execute reach the caller.
    /// </summary>
    public virtual string HandleCommand(string iCommand, string iQuery)
    {
      if (!Active) return "station inactive";

      Command cmd = m_CommandFactory.GetCommand(iCommand);
      cmd.Create(iQuery);
      return cmd.Execute(this);
    }
    #endregion IStation
  }
}
