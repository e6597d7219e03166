// Stand-in for the core (Lanverex.Net / swebconnect / callarel), the host that loads PcdWebServerSim: it does
// the host's part and no more. A loader with a console logger and the configuration starts the web server,
// the S-Bus master server and the PcdWebServerSim component, and stops them on Ctrl+C.
// With --remote it also listens on 127.0.0.1 for the RemoteLoader's commands: a request ends with "\n\n", so does
// the reply; ping -> pong; shutdown stops the components and ends the program; anything else gets an error reply.
// Arguments: --port=N (web server port, default 8080), --remote, --cmdport=N (command port, default 1750).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZALRIVO.CS.Core.Interfaces.Component;
using ZALRIVO.CS.Core.Interfaces.Configuration;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.PcdWebServerSim;
using ZALRIVO.CS.SBMasterUtils;

namespace ZALRIVO.CS.Core
{
    public class ConsoleLogger : AComponent, ILogger
    {
        public ConsoleLogger()
            : base("ZALRIVO.CS.Core.ConsoleLogger", "Console Logger", 0, true, false)
        {
        }

        public void Log(ILogSource iSource, LogMessageType iType, string iFormat, params object[] iArgs)
        {
            string lMessage = (iArgs == null || iArgs.Length == 0) ? iFormat : string.Format(iFormat, iArgs);
            Console.WriteLine("{0} [{1}] {2}", iType, iSource == null ? "" : iSource.ShortLogName, lMessage);
        }

        protected override void DoStart(ILoader iLoader)
        {
        }

        protected override void DoStop()
        {
        }
    }

    public class CoreLoader : AComponent, ILoader
    {
        private ConsoleLogger m_Logger = new ConsoleLogger();
        private ZALRIVO.CS.Core.Configuration.Configuration m_Configuration = new ZALRIVO.CS.Core.Configuration.Configuration();
        private List<IComponent> m_Components = new List<IComponent>();

        public CoreLoader(int iPort)
            : base("ZALRIVO.CS.Core.Loader", "Core Loader", 0, true, false)
        {
            m_Components.Add(m_Configuration);
            m_Components.Add(m_Logger);
            m_Components.Add(new WebServer(iPort));
            m_Components.Add(new SBMasterServer());
            m_Components.Add(new PcdWebServerSimComponent());
        }

        public ILogger Logger
        {
            get { return m_Logger; }
        }

        public IConfiguration Configuration
        {
            get { return m_Configuration; }
        }

        public IComponent GetComponentByInterface(Type iType)
        {
            return m_Components.Find(iType.IsInstanceOfType);
        }

        protected override void DoStart(ILoader iLoader)
        {
            foreach (IComponent lComponent in m_Components)
            {
                lComponent.Start(this);
            }
        }

        protected override void DoStop()
        {
            for (int i = m_Components.Count - 1; i >= 0; i--)
            {
                m_Components[i].Stop();
            }
        }
    }

    /// <summary>
    /// the core's command port, for the RemoteLoader
    /// </summary>
    public class CommandListener
    {
        private const string cTerm = "\n\n";
        private TcpListener m_Listener;
        private Thread m_Thread;
        private Action m_Shutdown;

        public CommandListener(int iPort, Action iShutdown)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, iPort);
            m_Shutdown = iShutdown;
        }

        public void Start()
        {
            m_Listener.Start();
            m_Thread = new Thread(Listen);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient lClient;
                try
                {
                    lClient = m_Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                string lRequest = null;
                using (lClient)
                {
                    try
                    {
                        NetworkStream lStream = lClient.GetStream();
                        lRequest = Read(lStream);
                        string lReply = lRequest == "ping" ? "pong" : lRequest == "shutdown" ? "shutting down" : "error: unknown command '" + lRequest + "'";
                        byte[] lBytes = Encoding.ASCII.GetBytes(lReply + cTerm);
                        lStream.Write(lBytes, 0, lBytes.Length);
                    }
                    catch (IOException)
                    {
                    }
                }
                if (lRequest == "shutdown")
                {
                    m_Shutdown();
                }
            }
        }

        private static string Read(NetworkStream iStream)
        {
            StringBuilder lText = new StringBuilder();
            byte[] lBuffer = new byte[1024];
            int lCount;
            while (lText.ToString().IndexOf(cTerm) < 0 && (lCount = iStream.Read(lBuffer, 0, lBuffer.Length)) > 0)
            {
                lText.Append(Encoding.ASCII.GetString(lBuffer, 0, lCount));
            }
            string lRequest = lText.ToString();
            int lEnd = lRequest.IndexOf(cTerm);
            return lEnd < 0 ? lRequest : lRequest.Substring(0, lEnd);
        }
    }

    public static class Program
    {
        public static int Main(string[] iArgs)
        {
            int lPort = 8080;
            int lCommandPort = 1750;
            bool lRemote = false;
            foreach (string lArg in iArgs)
            {
                if (lArg.StartsWith("--port="))
                {
                    lPort = int.Parse(lArg.Substring(7));
                }
                else if (lArg.StartsWith("--cmdport="))
                {
                    lCommandPort = int.Parse(lArg.Substring(10));
                }
                else if (lArg == "--remote")
                {
                    lRemote = true;
                }
                else
                {
                    Console.Error.WriteLine("Invalid argument: " + lArg);
                    return 1;
                }
            }

            ManualResetEvent lStop = new ManualResetEvent(false);
            Console.CancelKeyPress += (iSender, iEvent) => { iEvent.Cancel = true; lStop.Set(); };

            CoreLoader lLoader = new CoreLoader(lPort);
            lLoader.Start(lLoader);
            Console.WriteLine("Core running, web server on http://127.0.0.1:{0}/ (Ctrl+C stops it)", lPort);
            CommandListener lCommands = lRemote ? new CommandListener(lCommandPort, () => lStop.Set()) : null;
            if (lCommands != null)
            {
                lCommands.Start();
                Console.WriteLine("Listening for commands on 127.0.0.1:{0}", lCommandPort);
            }
            lStop.WaitOne();
            lLoader.Stop();
            if (lCommands != null)
            {
                lCommands.Stop();
            }
            return 0;
        }
    }
}
