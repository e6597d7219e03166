/*
 * Logger component that stores nothing and sends each message as one ASCII UDP datagram,
 * "Type|text", to the host and port from its memento. DoStart creates the memento and UdpClient,
 * and DoStop closes and clears them. Both hold loggerLock, and so does Log, so a message either
 * goes out on a live client or is dropped. Send errors and a missing client are ignored, so
 * logging never throws to the caller.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using ZALRIVO.CS.Core.Configuration;
using ZALRIVO.CS.Core.Interfaces.Component;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ElveRo.CALLAREL.ExternalCore.RemoteLog;
using System.Diagnostics.CodeAnalysis;

namespace ElveRo.CALLAREL.ExternalCore.RemoteLog {
    /// <summary>
    /// This class doesn't log anything. It sends the logged messages
    /// to another process which usually resides on a remote machine.
    /// </summary>
    public class RemoteLogger :
              AComponent,
        ILogger,
        ILogSource
    {
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const string ID = "ElveRo.CALLAREL.Logger.RemoteLog.RemoteLogger";
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const string NAME = "Remote Logger";
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const int PRIO = 0;
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const bool START_BY_DEFAULT = true;
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        private const bool DISABLABLE = false;

        /// <summary>
        /// Exists only between DoStart and DoStop, which also bounds when Port and Host can be
        /// read.
        /// </summary>
        private RemoteLoggerMemento settings;
        private UdpClient udpClient;
        /// <summary>
        /// Serialises start, stop and sending, so Log never sees a half-built or closed client.
        /// </summary>
        private object loggerLock = new object();

        public RemoteLogger()
            : base(ID, NAME, PRIO, START_BY_DEFAULT, DISABLABLE) {
        }

        protected override void DoStart(ILoader loader) {
            lock (loggerLock) {
                // Settings are saved under this component, not under the loader.
                settings = new RemoteLoggerMemento(loader, this, this);
                udpClient = new UdpClient();
            }
        }

        protected override void DoStop() {
            lock (loggerLock) {
                settings = null;
                try {
                    udpClient.Close();
                } catch {
                }
                udpClient = null;


            }
        }

        public void Log(ILogSource src, LogMessageType type, string fmtMsg, params object[] objects) {
            // Checked before the lock as a quick exit. The null check inside the lock covers a
            // stop that happens in between.
            if (!IsRunning) {
                return;
            }
            lock (loggerLock) {
                if (udpClient == null) {
                    return;
                }

                string msg;
                try {
                    // If the arguments do not match the placeholders, the raw format string is
                    // sent with a prefix instead of throwing.
                    msg = string.Format(fmtMsg, objects);
                } catch {
                    msg = "Illegal formated message: " + fmtMsg;
                }
                // E.g. type Info, fmtMsg "Got {0}" and argument "x" give "Info|Got x".
                msg = type.ToString() + '|' + msg;

                byte[] sendBytes = Encoding.ASCII.GetBytes(msg);

                IPEndPoint endPoint = null;

                // Host and Port are read again for every message, so changed settings apply to the
                // next one. A non-IP host makes Parse throw, leaving endPoint null.
                try {
                    endPoint = new IPEndPoint(IPAddress.Parse(Host), Port);
                } catch {
                }

                try {
                    if (endPoint != null) {
                        udpClient.Send(sendBytes, sendBytes.Length, endPoint);
                    } else {
                        // This overload resolves a host name rather than an IP literal.
                        udpClient.Send(sendBytes, sendBytes.Length, Host, Port);
                    }

                } catch {
                }
            }
        }

        public string[] GetLatestLogMessages(int l, bool reverse) {
            throw new NotSupportedException("This the remote logger doesn't support this feature");
        }

        public int Port {
            get { return settings.Port; }
            set { settings.Port = value; }
        }
        public string Host {
            get { return settings.Host; }
            set { settings.Host = value; }
        }

        public string ShortLogName {
            get {
                return "RLG";
            }
        }

        public LogMessageType DefaultEnabledLogMessageTypes {
            get {
                return LogMessageType.Components;
            }
        }

        public LogMessageType SendsLogMessageTypes {
            get {
                return LogMessageType.Components;
            }
        }
    }
}
