/*
 * Connects the web server to the simulated stations. As a web content provider,
 * CanHandleWebRequest parses the URI leniently and asks the matching station whether it accepts
 * the command. HandleWebRequest(request, lookInRoot) then parses the URI again and sends back the
 * station's text reply. As a web-config provider, the single-argument HandleWebRequest parses a
 * setup URI and hands the command to the station list. The class also implements IStationContext
 * and passes itself to the station list and to setup commands, so they can reach the loader,
 * logging and the list itself.
 */
using System;
using System.Globalization;
using ZALRIVO.CS.Core.Interfaces.WebServer;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.Core.Interfaces.WebConfig;
using ZALRIVO.CS.SBUtils;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class StationManager : IWebContentProvider, IWebConfigContentProvider, IStationContext
    {
        private const int cWebContentPriority = 4;
        private IStationList m_StationList = null;
        private PcdWebServerSimMemento m_Settings = null;
        private ILoader m_Loader = null;
        private ILogSource m_LogSource = null;
        /// <summary>
        /// This component identifier is handed to SetupURIParser when setup request URIs are
        /// parsed.
        /// </summary>
        private string m_CompID = "ZALRIVO.CS.PcdWebServerSim";

        public StationManager(PcdWebServerSimMemento iSettings, ILoader iLoader, ILogSource iLogSource)
        {
            m_Loader = iLoader;
            m_LogSource = iLogSource;
            m_Settings = iSettings;
            // The station list is created last because its constructor loads stations at once and
            // hands them this object as their context.
            m_StationList = new StationList(iSettings, this);
        }

        public void Stop()
        {
            // Closes all stations and keeps their data directories. RemoveAllStations also clears
            // the stations from the stored settings.
            m_StationList.RemoveAllStations(false);
        }

        public void AddStation(string name, string group, string type)
        {
            // Runs the AddStation setup command directly, without going through the query parser.
            // Group is passed only when it is given. Every exception is swallowed, so the caller
            // gets no sign that an add failed.
            try
            {
                //Components should throw no exception on usage
                SetupCmdAddStation setup = new SetupCmdAddStation();
                setup.HandleParameter("STATION", name);
                if (group != null)
                {
                    setup.HandleParameter("GROUP", group);
                }
                setup.HandleParameter("TYPE", type);
                setup.Execute(this);
            }
            catch { }
          
        }

        public void RemoveStation(string name, string group)
        {
            // Unlike AddStation, exceptions from parameter handling or from Execute reach the
            // caller.
            SetupCmdRemoveStation setup = new SetupCmdRemoveStation();
            setup.HandleParameter("STATION", name);
            if (group != null)
            {
                setup.HandleParameter("GROUP", group);
            }

            setup.Execute(this);
        }

        public string GetStationType(string name, string group)
        {
            
            // The name is lowercased to match the stored keys, and an unknown name throws from
            // GetStation.
            return  m_StationList.GetStation(name.ToLower(CultureInfo.InvariantCulture), group).GetStationType();
        }
        public RequestHandableResponse CanHandleWebRequest(IHttpRequest request, bool lookInRoot)
        {
            RequestHandableResponse result = RequestHandableResponse.cNotHandable;
            try
            {
                URIParser uriParser = new URIParser();
                // ParseEx reports most malformed URIs as not handable instead of throwing. The
                // catch below covers the rest, including an unknown station name.
                result = uriParser.ParseEx(request.Uri);
                if (RequestHandableResponse.cHandable == result)
                {
                    IStation station = m_StationList.GetStation(uriParser.Station.ToLower(CultureInfo.InvariantCulture), "");
                    if (station != null)
                    {
                        // The station itself decides whether it handles this command and query.
                        result = station.CanHandleCommand(uriParser.Command, uriParser.Query);
                    }
                    else
                    {
                        result = RequestHandableResponse.cNotHandable;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure means not handable, so a bad request is left to other providers
                // instead of raising an error to the server.
                result = RequestHandableResponse.cNotHandable;
                Globals.Logger.Log(LogMessageType.DebugError, String.Format("Exception withMessage {0}, catched on CanHandleWebRequest", ex.Message));
            }
            return result;
        }

        public void HandleWebRequest(IHttpRequest request, bool lookInRoot)
        {
            string response;
            try
            {
                URIParser uriParser = new URIParser();
                // Parse throws EResponseException for malformed URIs, and the exception's message
                // becomes the reply text.
                uriParser.Parse(request.Uri);
                IStation station = m_StationList.GetStation(uriParser.Station.ToLower(CultureInfo.InvariantCulture), "");
                if (station == null) throw new EResponseException("requested station no more available");
                response = station.HandleCommand(uriParser.Command, uriParser.Query);
            }
            catch (EResponseException ex)
            {
                response = ex.Message;
                Globals.Logger.Log(LogMessageType.DebugError, String.Format("EResponseException, Message:{0}, Where:HandleWebRequest(IHttpRequest request, bool lookInRoot)", ex.Message));
            }
            catch (Exception ex)
            {
                response = String.Format("unknown error:{0}, stack{1}", ex.Message, ex.StackTrace);
                Globals.Logger.Log(LogMessageType.DebugError, String.Format("Exception,Message:{0}, Where:HandleWebRequest(IHttpRequest request, bool lookInRoot)", ex.Message));
            }
            // Replies are sent as text with caching disabled, so each request reaches the
            // simulator.
            request.Response.SetHeader("Cache-Control", "no-cache");
            request.Response.SendStringResponse(response, ".txt", System.Text.Encoding.Default);
        }

        public int WebContentPriority
        {
            get { return cWebContentPriority; }
        }

        public void HandleWebRequest(IHttpRequest request)
        {

            string response;
            try {
                SetupURIParser uriParser = new SetupURIParser(this.m_CompID);
                uriParser.Parse(request.Uri);

                // The station list runs the command under its lock and returns the command's
                // "code|text" reply.
                response = m_StationList.HandleSetupCommand(uriParser.Command, uriParser.Query);

            }
            catch (EResponseException ex)
            {
                response = ex.Message;
                Globals.Logger.Log(LogMessageType.DebugError, String.Format("EResponseException with Message {0},catched on HandleWebRequest(IHttpRequest request)", ex.Message));
            }
            catch (Exception ex)
            {
                response = String.Format("unknown error:{0}, stack{1}", ex.Message, ex.StackTrace);
                Globals.Logger.Log(LogMessageType.DebugError, String.Format("Exception with Message {0},catched on HandleWebRequest(IHttpRequest request)", ex.Message));
            }
            request.Response.SetHeader("Cache-Control", "no-cache");
            request.Response.SendStringResponse(response, ".txt");
        }


        public WebConfigMainPageExtension[] MainPageExtensions
        {
            // No web-config page extensions are contributed.
            get { return null; }
        }

        public WebConfigExtension[] SettingsPageExtensions
        {
            get { return null; }
        }

        public WebConfigExtension[] StartPageExtensions
        {
            get { return null; }
        }


        #region IStationContext Members

        ILoader IStationContext.Loader
        {
            get { return m_Loader; }
        }

        IStationList IStationContext.StationList
        {
            get { return m_StationList; }
        }

        ILogSource IStationContext.LogSource
        {
            get { return m_LogSource; }
        }

        /// <summary>
        /// Station logging goes through the loader's logger, tagged with this component's log
        /// source, while the manager's own errors go to Globals.Logger.
        /// </summary>
        void IStationContext.Log(LogMessageType type, string fmtMsg, params object[] objects)
        {
            m_Loader.Logger.Log(m_LogSource, type, fmtMsg, objects);
        }

        #endregion
    }
}
