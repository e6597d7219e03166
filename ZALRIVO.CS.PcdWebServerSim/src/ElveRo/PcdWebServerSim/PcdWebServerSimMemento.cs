/*
 * Keeps the simulator's persistent settings: a default data directory and a table of station
 * entries keyed by station name. The constructor hands itself to the configuration's GetSettings.
 * The DefaultDir setter and each station method that changes an entry call SetSettings at once, so
 * every change is written through immediately. WriteToXmlDoc and RestoreFormXmlDoc define the XML
 * form: a root named by cMementoID, holding a defaultdir element with a path attribute and a
 * stationlist of pcd elements whose attributes carry the station fields. The station methods share
 * m_SynchObj as their lock.
 */
using System;
using System.Collections.Generic;

using ElveRo.CALLAREL.Core.Interfaces.Configuration;
using ElveRo.CALLAREL.Core.Lib.XML;
using ElveRo.CALLAREL.Core.Interfaces.Component;
using System.Xml;
using System.IO;

namespace ElveRo.PcdWebServerSim
{
  public class PcdWebServerSimMemento : IMemento
  {
    #region private members
    /// <summary>
    /// RestoreFormXmlDoc ignores any document whose root element does not carry this name, and
    /// WriteToXmlDoc uses it as the root.
    /// </summary>
    private const string cMementoID = "pcdwebserversim_drv_settings";
    private IConfiguration m_Configuration = null;
    private IComponent m_Component = null;
    private object m_SynchObj = new object();
    private Dictionary<string, StationXML> m_StationContainer = new Dictionary<string, StationXML>();
    /// <summary>
    /// Used until a restore or DefaultDir supplies another path; both add a trailing directory
    /// separator to a non-empty path.
    /// </summary>
    private string m_DefaultDataDir = "C:\\WebPages\\";
    #endregion

    #region Konstruktion/Desktruktion
    /// <summary>
    /// Gets an instance of PcdWebServerSimMemento and make it configuration persistent. 
    /// </summary>
    /// <param name="iConfiguration">A reference to a <c>Configuration</c> interface.</param>
    /// <param name="iComponent">A reference to the component itselfe.</param>
    public PcdWebServerSimMemento(IConfiguration iConfiguration, IComponent iComponent)
    {
      m_Configuration = iConfiguration;
      m_Component = iComponent;
      if (m_Configuration != null)
      {
        m_Configuration.GetSettings(m_Component, this);
      }
    }
    #endregion Konstruktion/Desktruktion
    
    #region [IMemento] members

    /// <summary>
    /// Writes all values that have to be persistent in a <c>XmlDocument</c>.
    /// </summary>
    /// <param name="doc">The <c>XmlDocument</c> in which the values will be written.</param>
    /// <seealso cref="ElveRo.CALLAREL.Core.Interfaces.Configuration.IMemento.WriteToXmlDoc"/>
    public void WriteToXmlDoc(XmlDocument doc)
    {
      // The root is appended straight to doc, so doc must not already have a document element;
      // XmlDocument allows only one.
      XmlElement xRoot = doc.CreateElement(cMementoID);
      doc.AppendChild(xRoot);

      XmlElement xDefaultDir = doc.CreateElement("defaultdir");
      xRoot.AppendChild(xDefaultDir);
      XmlAttribute xAttr = doc.CreateAttribute("path");
      xAttr.Value = m_DefaultDataDir;
      xDefaultDir.Attributes.Append(xAttr);

      XmlElement xStationsList = doc.CreateElement("stationlist");
      xRoot.AppendChild(xStationsList);

      foreach (StationXML xStationXML in m_StationContainer.Values)
      {
        XmlElement xStation = doc.CreateElement("pcd");
        xStationsList.AppendChild(xStation);

        xAttr = doc.CreateAttribute("ACTIVE");
        // bool.ToString gives True or False; the restore compares with "true" ignoring case, so
        // the flag round-trips.
        xAttr.Value = xStationXML.Active.ToString();
        xStation.Attributes.Append(xAttr);

        xAttr = doc.CreateAttribute("DIRECTORY");
        xAttr.Value = xStationXML.DataDir;
        xStation.Attributes.Append(xAttr);

        xAttr = doc.CreateAttribute("NAME");
        xAttr.Value = xStationXML.Name;
        xStation.Attributes.Append(xAttr);

        xAttr = doc.CreateAttribute("TYPE");
        xAttr.Value = xStationXML.Type;
        xStation.Attributes.Append(xAttr);

        if (xStationXML.AdditionalParameters != null)
        {
          foreach (string xKey in xStationXML.AdditionalParameters.Keys)
          {
            // Extra parameters are written under upper-cased names; on restore every attribute
            // outside the four fixed names lands back in AdditionalParameters under its
            // upper-cased name.
            xAttr = doc.CreateAttribute(xKey.ToUpper());
            xAttr.Value = xStationXML.AdditionalParameters[xKey];
            xStation.Attributes.Append(xAttr);
          }
        }
      }
    }

    /// <summary>
    /// Sets all values that had to be set persistent out of a <c>XmlDocument</c>.
    /// </summary>
    /// <param name="doc">The <c>XmlDocument</c> from which the values would be set.</param>
    /// <seealso cref="ElveRo.CALLAREL.Core.Interfaces.Configuration.IMemento.RestoreFormXmlDoc"/>
    public void RestoreFormXmlDoc(XmlDocument doc)
    {
      // A missing or foreign root leaves the current directory and stations unchanged.
      if (doc.DocumentElement == null || doc.DocumentElement.Name != cMementoID)
      {
        return;
      }

      XmlElement xRoot = doc.DocumentElement;
      
      { //Default Dir
        XmlElement xDefaultDir = xRoot.SelectSingleNode("defaultdir") as XmlElement;
        if (xDefaultDir != null)
        {
          m_DefaultDataDir = xDefaultDir.GetAttribute("path");
          // Appends a separator to a non-empty path that lacks one, e.g. C:\Data becomes C:\Data\
          // on Windows; an empty path stays empty.
          if (m_DefaultDataDir.Length > 0 && m_DefaultDataDir[m_DefaultDataDir.Length-1] != Path.DirectorySeparatorChar)
          {
            m_DefaultDataDir += Path.DirectorySeparatorChar;
          }
        }
      }

      //read configuration
      XmlElement xStationsList = xRoot.SelectSingleNode("stationlist") as XmlElement;
      if (xStationsList != null)
      {
        // Stations are replaced only when a stationlist element exists; without it the current
        // table is kept.
        m_StationContainer.Clear();
        foreach (XmlNode xStation in xStationsList.ChildNodes)
        {
          if (xStation.Name == "pcd")
          {
            StationXML xStationXML = new StationXML();
            foreach (XmlNode xAttribute in xStation.Attributes)
            {
              // Attribute names are matched upper-cased, so NAME, Name and name all set the
              // station name.
              string xUName = xAttribute.Name.ToUpper();
              switch (xUName)
              {
                case "ACTIVE":
                  xStationXML.Active = string.Equals("true", xAttribute.Value, StringComparison.CurrentCultureIgnoreCase);
                  break;
                case "DIRECTORY":
                  xStationXML.DataDir = xAttribute.Value;
                  break;
                case "NAME":
                  xStationXML.Name = xAttribute.Value;
                  break;
                case "TYPE":
                  xStationXML.Type = xAttribute.Value;
                  break;
                default:
                  xStationXML.AdditionalParameters[xUName] = xAttribute.Value;
                  break;
              }
            }//foreach (XmlNode xAttribute in xStation.Attributes)

            // Dictionary.Add throws on a repeated NAME, leaving the table holding only the
            // stations read before it.
            m_StationContainer.Add(xStationXML.Name, xStationXML);

          }//if (xStation.Name == "pcd")
        }
      }
    }
    #endregion [IMemento] members

    #region props
    public string DefaultDir
    {
      get
      {
        return m_DefaultDataDir;
      }
      set
      {
        // The check runs before normalizing, so setting C:\Data while C:\Data\ is stored still
        // counts as a change and saves again.
        if (value != m_DefaultDataDir)
        {
          m_DefaultDataDir = value;
          if (m_DefaultDataDir.Length > 0 && m_DefaultDataDir[m_DefaultDataDir.Length - 1] != Path.DirectorySeparatorChar)
          {
            m_DefaultDataDir += Path.DirectorySeparatorChar;
          }
          //direclty save in configuration
          m_Configuration?.SetSettings(m_Component, this);
        }
      }
    }
    #endregion

    #region stations handling
    public void AddStation(string iStationName, string iDataDir, bool iActive, string iType)
    {
      lock (m_SynchObj)
      {
        StationXML xStationXML = new StationXML(iStationName, iDataDir, iActive, iType);
        // A name already present makes Add throw before SetSettings, so nothing is saved.
        m_StationContainer.Add(xStationXML.Name, xStationXML);

        //direclty save in configuration
        m_Configuration?.SetSettings(m_Component, this);
      }
    }

    public void RemoveStation(string iStationName)
    {
      lock (m_SynchObj)
      {
        // Saves even when the name was not present.
        m_StationContainer.Remove(iStationName);
        //direclty save in configuration
        m_Configuration?.SetSettings(m_Component, this);
      }
    }

    public void RemoveAllStations()
    {
      lock (m_SynchObj)
      {
        m_StationContainer.Clear();
        //direclty save in configuration
        m_Configuration?.SetSettings(m_Component, this);
      }
    }

    public StationXML GetStation(string iName)
    {
      StationXML xStationXML = null;
      lock (m_SynchObj)
      {
        // Returns the stored instance itself, or null for an unknown name; changing it alters the
        // table without calling SetSettings.
        m_StationContainer.TryGetValue(iName, out xStationXML);
      }
      return xStationXML;
    }

    public bool UpdateStation(string iStationName, bool iActive, string iDir)
    {
      bool xOK = false;
      lock (m_SynchObj)
      {
        StationXML xStationXML = null;
        // Unknown names return false and skip the save.
        if (m_StationContainer.TryGetValue(iStationName, out xStationXML))
        {
          xStationXML.Active = iActive;
          xStationXML.DataDir = iDir;

          //direclty save in configuration
          m_Configuration?.SetSettings(m_Component, this);
          xOK = true;
        }
      }
      return xOK;
    }

    public StationXML[] GetStations()
    {
      StationXML[] xStationXMLList = null;
      lock (m_SynchObj)
      {
        xStationXMLList = new StationXML[m_StationContainer.Count];
        // The copy is taken under the lock, so callers get a fixed-size snapshot, though its
        // elements are the same objects as in the table.
        m_StationContainer.Values.CopyTo(xStationXMLList, 0);
      }
      return xStationXMLList;
    }
    #endregion stations handling
  }
}
