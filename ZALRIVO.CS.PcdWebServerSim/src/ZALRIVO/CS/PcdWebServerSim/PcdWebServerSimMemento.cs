/*
 * Keeps the simulator's stored settings, a default data directory and a set of stations keyed by
 * name, and maps them to and from an XML document whose root element is named by cMementoID. The
 * constructor hands the memento to the configuration through GetSettings. Each successful change
 * through DefaultDir, AddStation, RemoveStation, RemoveAllStations or UpdateStation pushes the
 * whole memento back through SetSettings. The station methods take m_SynchObj; DefaultDir and the
 * two XML methods do not.
 */
using System;
using System.IO; // Path
using System.Xml; // XmlDocument, XmlElement
using System.Collections.Generic; // Dictionary
using ZALRIVO.CS.Core.Interfaces.Configuration; // IMemento, IConfiguration
using ZALRIVO.CS.Core.Interfaces.Component; // IComponent

namespace ZALRIVO.CS.PcdWebServerSim
{

   /// <summary>
   /// handles the HMIServer configuration File
   /// </summary>
   public class PcdWebServerSimMemento : IMemento
   {

      /// <summary>
      /// Both fields are set before GetSettings runs, because the configuration receives this
      /// memento together with the component. With a null configuration the defaults stay and the
      /// ?. calls below never store anything.
      /// </summary>
      public PcdWebServerSimMemento (IConfiguration iConfiguration, IComponent iComponent)
      {
         m_Configuration = iConfiguration;
         m_Component = iComponent;

         if (m_Configuration != null)
         {
            m_Configuration.GetSettings (m_Component, this);
         }
      }


      /// <summary>
      /// Appends its own root element to doc, so doc must not have a document element yet, since
      /// XmlDocument allows only one root. Output is a defaultdir element with a path attribute,
      /// then a stationlist holding one pcd element per station with ACTIVE, DIRECTORY, NAME, TYPE
      /// and any additional attributes.
      /// </summary>
      public void WriteToXmlDoc (XmlDocument doc)
      {
         // create root element
         XmlElement root = doc.CreateElement (cMementoID);
         doc.AppendChild (root);

         //---- defaultpdcdir ----
         XmlElement dir = doc.CreateElement ("defaultdir");
         root.AppendChild (dir);

         XmlAttribute att = doc.CreateAttribute ("path");
         att.Value = m_DefaultDataDir;
         dir.Attributes.Append (att);


         //---- pcd list ----
         XmlElement stationlist = doc.CreateElement ("stationlist");
         root.AppendChild (stationlist);

         foreach (StationXML stationXML in m_StationContainer.Values)
         {
            XmlElement station = doc.CreateElement ("pcd");
            stationlist.AppendChild (station);

            // active flag
            att = doc.CreateAttribute ("ACTIVE");
            // bool.ToString writes True or False, and RestoreFormXmlDoc compares ignoring case, so
            // the flag reads back correctly.
            att.Value = stationXML.Active.ToString ();
            station.Attributes.Append (att);

            // data directory
            att = doc.CreateAttribute ("DIRECTORY");
            att.Value = stationXML.DataDir;
            station.Attributes.Append (att);

            // name
            att = doc.CreateAttribute ("NAME");
            att.Value = stationXML.Name;
            station.Attributes.Append (att);

            // type
            att = doc.CreateAttribute ("TYPE");
            att.Value = stationXML.Type;
            station.Attributes.Append (att);

            // additional attributes (return sorted list)
            if (stationXML.AdditionalParameters != null)
            {
               foreach (String key in stationXML.AdditionalParameters.Keys)
               {
                  // Keys are upper-cased to match how RestoreFormXmlDoc stores unknown attributes.
                  // A key that upper-cases to an existing attribute name replaces that attribute
                  // through Append.
                  att = doc.CreateAttribute (key.ToUpper());
                  att.Value = stationXML.AdditionalParameters[key];
                  station.Attributes.Append(att);
               }
            }
         } // end of foreach
      }


      /// <summary>
      /// A missing or differently named root leaves the current settings untouched. Without
      /// defaultdir the directory is kept, and without stationlist the stations are kept.
      /// </summary>
      public void RestoreFormXmlDoc (XmlDocument doc)
      {
         // check if valid config file
         if ((doc.DocumentElement == null) ||
             (doc.DocumentElement.Name != cMementoID))
         {
            return;
         }

         XmlElement root = doc.DocumentElement;

         //---- default pcd dir ----
         XmlElement dir = (root.SelectSingleNode ("defaultdir") as XmlElement);
         if (dir != null)
         {
            m_DefaultDataDir = dir.GetAttribute ("path");

            // Adds a trailing separator, e.g. C:\Data becomes C:\Data\ on Windows; an empty path
            // stays empty.
            if (
               (m_DefaultDataDir.Length > 0) &&
               (m_DefaultDataDir[m_DefaultDataDir.Length - 1] != Path.DirectorySeparatorChar)
               )
            {
               m_DefaultDataDir = m_DefaultDataDir + Path.DirectorySeparatorChar;
            }
         }


         //---- station list ----
         XmlElement stationlist = (root.SelectSingleNode ("stationlist") as XmlElement);
         if (stationlist != null)
         {
            // The list is replaced, not merged. Children other than pcd elements are skipped.
            m_StationContainer.Clear ();

            foreach (XmlNode station in stationlist.ChildNodes)
            {
               if (station.Name == "pcd")
               {
                  StationXML stationXML = new StationXML ();

                  // read attributes
                  foreach (XmlAttribute att in station.Attributes)
                  {
                     // Attribute names match ignoring case. ACTIVE is true only for the text true
                     // in any case; anything else gives false.
                     string nameupper = att.Name.ToUpper ();
                     switch (nameupper)
                     {
                        case "ACTIVE":
                           stationXML.Active = String.Equals ("true", att.Value, StringComparison.CurrentCultureIgnoreCase);
                           break;
                        case "DIRECTORY":
                           stationXML.DataDir = att.Value;
                           break;
                        case "NAME":
                           stationXML.Name = att.Value;
                           break;
                        case "TYPE":
                           stationXML.Type = att.Value;
                           break;
                        default:
                           // all other attributes are additional parameters
                           stationXML.AdditionalParameters[nameupper] = att.Value;
                           break;
                     } // end of switch
                  } // end of foreach

                  // Dictionary.Add throws ArgumentException on a duplicate NAME, so stations read
                  // so far stay and the rest are not read.
                  m_StationContainer.Add (stationXML.Name, stationXML);
               }
            } // enf of forech
         }
      }


      public string DefaultDir
      {
         get { return m_DefaultDataDir; }
         set
         {
            // The comparison runs before normalising. Assigning C:\x while C:\x\ is stored
            // therefore counts as a change: it normalises back to C:\x\ and still calls
            // SetSettings.
            if (value != m_DefaultDataDir)
            {
               m_DefaultDataDir = value;

               if (
                  (m_DefaultDataDir.Length > 0) &&
                  (m_DefaultDataDir[m_DefaultDataDir.Length - 1] != Path.DirectorySeparatorChar)
                  )
               {
                  m_DefaultDataDir = m_DefaultDataDir + Path.DirectorySeparatorChar;
               }

               m_Configuration?.SetSettings (m_Component, this);
            }
         }
      }


      /// <summary>
      /// adds a stationXML
      /// </summary>
      /// <param name="iStationName">the station name</param>
      /// <param name="iDataDir">the data directory</param>
      /// <param name="iActive">the active flag</param>
      /// <param name="iType">the station type (PCD or XML)</param>
      public void AddStation (
         string iStationName,
         string iDataDir,
         bool iActive,
         string iType)
      {
         // On a duplicate name Dictionary.Add throws inside the lock, so nothing is added and
         // SetSettings is not called.
         lock (m_SynchObj)
         {
            StationXML stationXML = new StationXML (iStationName, iDataDir, iActive, iType);
            m_StationContainer.Add (stationXML.Name, stationXML);

            m_Configuration?.SetSettings (m_Component, this);
         }
      }


      public void RemoveStation (string iStationName)
      {
         lock (m_SynchObj)
         {
            // An unknown name changes nothing, yet the settings are still written.
            m_StationContainer.Remove (iStationName);
            m_Configuration?.SetSettings (m_Component, this);
         }
      }

      public void RemoveAllStations ()
      {
         lock (m_SynchObj)
         {
            m_StationContainer.Clear ();
            m_Configuration?.SetSettings (m_Component, this);
         }
      }


      /// <summary>
      /// Returns null for an unknown name. The result is the stored object itself, so changing it
      /// bypasses the lock and is only stored once another call writes the settings.
      /// </summary>
      public StationXML GetStation (string iName)
      {
         StationXML info = null;
         lock (m_SynchObj)
         {
            m_StationContainer.TryGetValue (iName, out info);
         }

         return info;
      }

      /// <summary>
      /// Changes only Active and DataDir. Returns false and writes nothing when the name is
      /// unknown.
      /// </summary>
      public bool UpdateStation (string iStationName, bool iActive, string iDir)
      {
         bool res = false;

         lock (m_SynchObj)
         {
            StationXML info = null;
            if (m_StationContainer.TryGetValue(iStationName, out info))
            {
                info.Active = iActive;
                info.DataDir = iDir;
                m_Configuration?.SetSettings(m_Component, this);
                res = true;
            }
         }

         return res;
      }

      /// <summary>
      /// Returns an array of stationXMLs
      /// </summary>
      /// <returns></returns>
      public StationXML[] GetStations ()
      {
         StationXML[] lStationInfos = null;
         lock (m_SynchObj)
         {
            // Sized and filled under one lock so Count and Values agree. The array is new, but its
            // elements are the stored objects.
            lStationInfos = new StationXML[m_StationContainer.Count];
            m_StationContainer.Values.CopyTo (lStationInfos, 0);
         }

         return lStationInfos;
      }


      //-------------------------------------------------------------------------------------------------
      //    private, protected things
      //-------------------------------------------------------------------------------------------------

      /// <summary>
      /// Container that holds all StationXML Objects
      /// </summary>
      private Dictionary<string, StationXML> m_StationContainer = new Dictionary<string, StationXML>();


      /// <summary>
      /// The ID to identify this component in the xml file
      /// </summary>
      private const string cMementoID = "pcdwebserversim_drv_settings";

      private IConfiguration m_Configuration;
      private IComponent m_Component;

      private object m_SynchObj = new object ();

      /// <summary>
      /// Already ends in a backslash, the form the setter and RestoreFormXmlDoc produce on Windows.
      /// </summary>
      private string m_DefaultDataDir = "C:\\WebPages\\";
   }

} // end of namespace
