/*
 * Persists the RemoteLogger's UDP target, host and port, as attributes of a
 * "remote_logger_settings" element under the component passed as saveAs. Defaults apply until the
 * configuration supplies stored values at construction. Setters save only on a real change and
 * only when a configuration exists. On restore, a missing host or port falls back to the default,
 * and a port outside 1024–65535 or one that is not a number is replaced by the default with an
 * error log.
 */
using System.Xml;
using ZALRIVO.CS.Core.Interfaces.Configuration;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.Logger;

namespace ElveRo.CALLAREL.ExternalCore.RemoteLog {
    public class RemoteLoggerMemento : IMemento {
        private const int DEFAULT_PORT = 1749;
        private const string DEFAULT_HOST = "127.0.0.1";
        private ILoader loader;
        private ILogSource src;
        /// <summary>
        /// The component whose settings slot is read and written, which need not be the loader.
        /// </summary>
        private ZALRIVO.CS.Core.Interfaces.Component.IComponent comp;

        private int port = DEFAULT_PORT;
        private string host = DEFAULT_HOST;

        public RemoteLoggerMemento(ILoader loader, ILogSource src, ZALRIVO.CS.Core.Interfaces.Component.IComponent saveAs) {
            this.loader = loader;
            this.src = src;
            this.comp = saveAs;
            if (loader.Configuration != null) {
                loader.Configuration.GetSettings(comp, this);
            }
        }

        #region Properties
        public int Port {
            get { return port; }
            set {
                if (value == port) {
                    return;
                }
                port = value;
                if (loader.Configuration != null) {
                    loader.Configuration.SetSettings(comp, this);
                }
            }
        }

        public string Host {
            get { return host; }
            set {
                if (value == host) {
                    return;
                }
                host = value;
                if (loader.Configuration != null) {
                    loader.Configuration.SetSettings(comp, this);
                }
            }
        }
        #endregion
        #region IMemento Members

        public void WriteToXmlDoc(XmlDocument doc) {
            XmlElement root = doc.CreateElement("remote_logger_settings");
            doc.AppendChild(root);

            XmlAttribute att = doc.CreateAttribute("port");
            // Concatenating with an empty string turns the int into text.
            att.Value = "" + port;
            root.Attributes.Append(att);

            att = doc.CreateAttribute("host");
            att.Value = host;
            root.Attributes.Append(att);
        }

        public void RestoreFormXmlDoc(XmlDocument doc) {
            XmlElement root = doc.DocumentElement;
            // An element with no attributes returns early, keeping the current values instead of
            // resetting them to defaults.
            if (root == null || root.Name != "remote_logger_settings" || root.Attributes.Count == 0) {
                return;
            }

            if (root.Attributes.GetNamedItem("host") != null) {
                host = root.Attributes["host"].Value;
            } else {
                host = DEFAULT_HOST;
            }

            if (root.Attributes.GetNamedItem("port") == null) {
                port = DEFAULT_PORT;
                // Returning here skips nothing else, since port is restored last.
                return;
            }

            try {
                int p = int.Parse(root.Attributes["port"].Value);
                // The setter has no such limit, so this range applies only to stored values. E.g.
                // "80" becomes 1749 and is logged.
                if (p < 1024 || p > 65535) {
                    p = DEFAULT_PORT;
                    loader.Logger.Log(src, LogMessageType.Error, "Error in configuration of remote logger. 'port' must be between 1024 and 65535. Using default {0}.", p);
                }
                port = p;
            } catch {
                // An unparsable value such as "abc" also ends up as 1749, with the same error
                // message.
                port = DEFAULT_PORT;
                loader.Logger.Log(src, LogMessageType.Error, "Error in configuration of remote logger. 'port' must be between 1024 and 65535. Using default {0}.", port);
            }


        }


        #endregion
    }
}
