/*
 * Holds the remote loader's settings: core host, command port, the command and startup timeouts,
 * the core executable path and arguments, and whether to launch the core. They are stored as
 * attributes of one "remote_loader_settings" XML element. The constructor fills in a default core
 * path first, then hands the memento to the configuration to load stored values. Every setter
 * ignores an unchanged value and otherwise saves the whole memento through the loader's
 * configuration. While restoring, a missing or invalid attribute leaves the current value in
 * place, except startCore, which falls back to its default.
 */
using System;
using System.Xml;
using System.IO;
using ZALRIVO.CS.Core.Interfaces.Configuration;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.Logger;
using Microsoft.Win32;
using ZALRIVO.CS.Core.Util;

namespace ElveRo.CALLAREL.ExternalCore.Loader {
    public class RemoteLoaderMemento : IMemento {
        private const bool DEFAULT_START_CORE = true;
        private const string DEFAULT_CORE_ARGS = "--remote";

        /// <summary>
        /// Milliseconds that StartCore keeps pinging before giving up.
        /// </summary>
        private const int DEFAULT_CORE_STARTUP_TIMEOUT = 20000;

        private const string DEFAULT_CORE_HOST = "127.0.0.1";
        private const int DEFAULT_COMMAND_PORT = 1750;
        /// <summary>
        /// Milliseconds passed to CoreCommandSender for each command.
        /// </summary>
        private const int DEFAULT_COMMAND_TIMEOUT = 3000;


        private string coreHost = DEFAULT_CORE_HOST;
        private int commandPort = DEFAULT_COMMAND_PORT;
        private int coreCommandTimeout = DEFAULT_COMMAND_TIMEOUT;
        private int coreStartupTimeout = DEFAULT_CORE_STARTUP_TIMEOUT;
        private bool startCore = DEFAULT_START_CORE;
        private string coreArgs = DEFAULT_CORE_ARGS;
        private string corePath;

        /// <summary>
        /// Candidate executable names, searched in this order in the application directory. The
        /// first one is also the last-resort return value.
        /// </summary>
        private string[] DEFAULT_CORE_FILES = new string[]{
			"Lanverex.Net.exe",
			"swebconnect.exe",
			"callarel.exe"
		};

        private ILoader loader;
        private ILogSource logSrc;

        public RemoteLoaderMemento(ILoader loader, ILogSource logSrc) {
            this.loader = loader;
            this.logSrc = logSrc;

            // Set before GetSettings so that a path found on disk is kept when nothing is stored.
            corePath = GetDefaultCorePath();

            if (loader.Configuration != null) {
                loader.Configuration.GetSettings(loader, this);

            }

        }

        /// <summary>
        /// Appends a new root element, so the document must not have one yet, because an
        /// XmlDocument accepts only one root.
        /// </summary>
        public void WriteToXmlDoc(XmlDocument doc) {
            XmlElement root = doc.CreateElement("remote_loader_settings");
            doc.AppendChild(root);

            XmlAttribute att;

            att = doc.CreateAttribute("cmdListenerPort");
            att.Value = commandPort.ToString();
            root.Attributes.Append(att);

            att = doc.CreateAttribute("coreHost");
            att.Value = coreHost;
            root.Attributes.Append(att);

            att = doc.CreateAttribute("startCore");
            // bool.ToString writes "True" or "False", and bool.Parse in RestoreFormXmlDoc accepts
            // both.
            att.Value = startCore.ToString();
            root.Attributes.Append(att);

            att = doc.CreateAttribute("coreCommandTimeout");
            att.Value = coreCommandTimeout.ToString();
            root.Attributes.Append(att);

            att = doc.CreateAttribute("coreStartUpTimeout");
            att.Value = coreStartupTimeout.ToString();
            root.Attributes.Append(att);

            att = doc.CreateAttribute("corePath");
            att.Value = corePath;
            root.Attributes.Append(att);

            att = doc.CreateAttribute("coreArgs");
            att.Value = coreArgs;
            root.Attributes.Append(att);




        }

        public void RestoreFormXmlDoc(XmlDocument doc) {
            // An empty document, or one holding another component's element, leaves all current
            // values in place.
            if (doc.DocumentElement == null || doc.DocumentElement.Name != "remote_loader_settings") {
                return;
            }
            XmlElement root = doc.DocumentElement;
            XmlAttribute port;

            try {
                port = (XmlAttribute)root.Attributes.GetNamedItem("cmdListenerPort");
                if (port != null) {
                    int val = int.Parse(port.Value);
                    // Ports 0 through 65535 pass this check. An out-of-range number is logged with
                    // its value, while an unparsable one is caught below and logged without it.
                    if (val < 0 || val > 65535) {
                        loader.Logger.Log(logSrc, LogMessageType.Warning, "Restoring settings: Found invalid command listener port value ({0}). Using default.", val);
                    } else {
                        commandPort = val;
                    }
                }

            } catch {
                loader.Logger.Log(logSrc, LogMessageType.Warning, "Restoring settings: Found invalid command listener port value. Using default.");
            }

            XmlAttribute host;
            host = (XmlAttribute)root.Attributes.GetNamedItem("coreHost");
            if (host != null) {
                // Taken as is, with no check, so an empty host string is stored too.
                coreHost = host.Value;
            }

            XmlAttribute c;
            c = (XmlAttribute)root.Attributes.GetNamedItem("coreStartUpTimeout");
            if (c != null) {
                try {
                    // Neither timeout is range-checked. A zero or negative value still gives one
                    // pass through each do-while loop in CoreCommandSender and StartCore.
                    coreStartupTimeout = int.Parse(c.Value);
                } catch {
                    loader.Logger.Log(logSrc, LogMessageType.Warning, "Restoring settings: Invalid value for attribute 'coreStartUpTimeout'. Using default.");
                }
            }

            c = (XmlAttribute)root.Attributes.GetNamedItem("coreCommandTimeout");
            if (c != null) {
                try {
                    coreCommandTimeout = int.Parse(c.Value);
                } catch {
                    loader.Logger.Log(logSrc, LogMessageType.Warning, "Restoring settings: Invalid value for attribute 'coreCommandTimeout'. Using default.");
                }
            }


            XmlAttribute p;
            p = (XmlAttribute)root.Attributes.GetNamedItem("corePath");
            // A stored path is used only if the file exists now. Otherwise the default lookup runs
            // again, replacing a stored path whose file has since gone.
            if (p != null && File.Exists(p.Value)) {
                corePath = p.Value;
            } else {
                corePath = GetDefaultCorePath();
            }

            XmlAttribute a;
            a = (XmlAttribute)root.Attributes.GetNamedItem("coreArgs");
            if (a != null) {
                coreArgs = a.Value;
            }


            XmlAttribute s;
            s = (XmlAttribute)root.Attributes.GetNamedItem("startCore");
            if (s != null) {
                try {
                    // bool.Parse ignores case and surrounding whitespace. Any other text resets
                    // the flag to true.
                    startCore = bool.Parse(s.Value);
                } catch {
                    loader.Logger.Log(logSrc, LogMessageType.Warning, "Restoring settings: Invalid value for attribute 'startCore'. Using default.");
                    startCore = DEFAULT_START_CORE;
                }
            }



        }

        /// <summary>
        /// Tries three sources in turn: the "Core" value under a registry key in
        /// HKEY_LOCAL_MACHINE, then each candidate name in the application directory, then the bare
        /// first candidate name with no directory.
        /// </summary>
        private string GetDefaultCorePath() {
            const string LANVEREX_REG_KEY = @"SOFTWARE\ElveRo\Lanverex.Net\2.0";
            // Try to read the path from the registry
            try {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LANVEREX_REG_KEY)) {
                    if (key != null) {
                        string path = (string)key.GetValue("Core");
                        // File.Exists is false for null, so a missing registry value falls
                        // through. A non-string value makes the cast throw, which the empty catch
                        // absorbs, as it does registry access errors.
                        if (File.Exists(path)) {
                            return path;
                        }
                    }
                }
            } catch {
            }
            // Look for a file that is named like a core in this directory and use that
            foreach (string file in DEFAULT_CORE_FILES) {
                string aPath = ZALRIVO.CS.Core.Util.Environment.AppPath;
                string path = Path.Combine(aPath, file);
                if (File.Exists(path)) {
                    return path;
                }
            }

            // Nothing worked, use the first default file name.
            return DEFAULT_CORE_FILES[0];
        }

        #region Properties
        public int CommandPort {
            get { return commandPort; }
            set {
                if (commandPort == value) {
                    return;
                }
                commandPort = value;
                // Unlike RemoteLoggerMemento, this setter does not check Configuration for null
                // before saving.
                loader.Configuration.SetSettings(loader, this);
            }
        }
        public string CoreHost {
            get { return coreHost; }
            set {
                if (coreHost == value) {
                    return;
                }
                coreHost = value;
                loader.Configuration.SetSettings(loader, this);
            }
        }
        public int CoreStartUpTimeout {
            get { return coreStartupTimeout; }
            set {
                if (coreStartupTimeout == value) {
                    return;
                }
                coreStartupTimeout = value;
                loader.Configuration.SetSettings(loader, this);
            }
        }
        public int CoreCommandTimeout {
            get { return coreCommandTimeout; }
            set {
                if (coreCommandTimeout == value) {
                    return;
                }
                coreCommandTimeout = value;
                loader.Configuration.SetSettings(loader, this);
            }
        }
        public string CorePath {
            get { return corePath; }
            set {
                if (corePath == value) {
                    return;
                }
                corePath = value;
                loader.Configuration.SetSettings(loader, this);
            }
        }
        public string CoreArgs {
            get { return coreArgs; }
            set {
                if (coreArgs == value) {
                    return;
                }
                coreArgs = value;
                loader.Configuration.SetSettings(loader, this);
            }
        }
        public bool StartCore {
            get { return startCore; }
            set {
                if (startCore == value) {
                    return;
                }
                startCore = value;
                loader.Configuration.SetSettings(loader, this);
            }
        }

        #endregion

    }

}
