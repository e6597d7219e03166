// Stand-in for the core (Lanverex.Net / swebconnect / callarel), the host that loads PcdWebServerSim: it does
// the host's part and no more. A loader with a console logger and the configuration starts the web server,
// the S-Bus master server and the PcdWebServerSim component, and stops them on Ctrl+C.
// Arguments: --port=N (web server port, default 8080).
using System;
using System.Collections.Generic;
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

    public static class Program
    {
        public static int Main(string[] iArgs)
        {
            int lPort = 8080;
            foreach (string lArg in iArgs)
            {
                if (lArg.StartsWith("--port="))
                {
                    lPort = int.Parse(lArg.Substring(7));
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
            lStop.WaitOne();
            lLoader.Stop();
            return 0;
        }
    }
}
