/*
 * Holds one station entry as read from or written to the settings: its name, data directory, type,
 * active flag and extra key/value parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class StationXML
    {
        private String m_StationName = String.Empty;
        private String m_DataDir = String.Empty;
        private String m_Type = String.Empty;
        private bool m_Active;
        private Dictionary<String, String> m_AdditionalParameters = new Dictionary<string, string>();

        public StationXML() { }
        public StationXML(string iStationName, string iDataDir, bool iActive, string iType):
            this(iStationName,iDataDir,iActive,iType, new Dictionary<String, String>())
        { 
        }
        public StationXML(string iStationName, string iDataDir, bool iActive, string iType, Dictionary<String, String> IAdditionalParameters)
        {
            // Names are stored lowercase using the invariant culture, and types uppercase using
            // the current culture. The data directory is stored as given, without the separator
            // that the DataDir setter appends.
            m_StationName = iStationName.ToLower(CultureInfo.InvariantCulture);
            m_DataDir = iDataDir;
            m_Active = iActive;
            m_Type = iType.ToUpper();
            // The dictionary is kept by reference, so later changes by the caller show up here.
            m_AdditionalParameters = IAdditionalParameters;
        }

        public String Type { get { return m_Type; } set { m_Type = value.ToUpper(); } }
        public String Name { get { return m_StationName; } set { m_StationName = value.ToLower(CultureInfo.InvariantCulture); } }
        public bool Active { get { return m_Active; } set { m_Active = value; } }
        public String DataDir
        {
            get { return m_DataDir; }
            set
            {
                m_DataDir = value;
                // An empty value stays empty; otherwise a trailing separator is added once. For
                // example, "data" becomes "data/" on a '/' platform, and "data/" stays unchanged.
                if (String.Empty != m_DataDir && m_DataDir[m_DataDir.Length - 1] != Path.DirectorySeparatorChar)
                {
                    m_DataDir = m_DataDir + Path.DirectorySeparatorChar;
                }
            }
        }
        public Dictionary<String, String> AdditionalParameters { get { return m_AdditionalParameters; } set { m_AdditionalParameters = value; } }
    }
}
