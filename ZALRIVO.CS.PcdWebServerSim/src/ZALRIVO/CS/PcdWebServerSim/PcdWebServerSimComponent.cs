using ZALRIVO.CS.Core.Interfaces.Component;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.Core.Interfaces.WebServer;

namespace ZALRIVO.CS.PcdWebServerSim
{
    /// <summary>
    /// The component that the core starts: it loads the settings, creates the station manager and hands it
    /// to the core's web server.
    /// </summary>
    public class PcdWebServerSimComponent : AComponent, ILogSource
    {
        private const string cID = "ZALRIVO.CS.PcdWebServerSim";
        private const string cName = "PCD Web Server Simulation";
        private const int cPrio = 0;
        private const bool cStartByDefault = true;
        private const bool cDisablable = true;

        private StationManager m_StationManager = null;
        private IWebServer m_WebServer = null;

        public PcdWebServerSimComponent()
            : base(cID, cName, cPrio, cStartByDefault, cDisablable)
        {
        }

        /// <summary>
        /// Settings are read before the station manager is built, because the manager takes them at
        /// construction. Only after that is it registered with the web server.
        /// </summary>
        protected override void DoStart(ILoader iLoader)
        {
            PcdWebServerSimMemento lSettings = new PcdWebServerSimMemento(iLoader.Configuration, this);
            m_StationManager = new StationManager(lSettings, iLoader, this);
            // The lookup uses "as", so a loader without an IWebServer component yields null here.
            m_WebServer = iLoader.GetComponentByInterface(typeof(IWebServer)) as IWebServer;
            m_WebServer.AddContentProvider(m_StationManager);
        }

        protected override void DoStop()
        {
            // the stations stay in the configuration, to be loaded at the next start
            m_WebServer.RemoveContentProvider(m_StationManager);
        }

        public string ShortLogName
        {
            get { return "PWSS"; }
        }

        public LogMessageType DefaultEnabledLogMessageTypes
        {
            get { return LogMessageType.Components; }
        }

        public LogMessageType SendsLogMessageTypes
        {
            get { return LogMessageType.Components; }
        }
    }
}
