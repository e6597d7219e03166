/*
 * Connects the web server to the station list. For normal requests it parses the URI into station,
 * command and query and delegates to that station, looked up with an empty group. For setup
 * requests it hands the parsed command to the station list. It also serves as the IStationContext
 * passed to the list. Every handled request ends with a no-cache text response carrying either the
 * result or an error text, so failures reach the client as body text. AddStation and RemoveStation
 * build setup commands directly.
 */
using System;
using System.Text;
using System.Globalization;
using ElveRo.CALLAREL.Core.Interfaces.Loader;
using ElveRo.CALLAREL.Core.Interfaces.Logging;
using ElveRo.CALLAREL.Core.Interfaces.WebServer;
using ElveRo.CALLAREL.Core.Interfaces.WebConfig;
using ElveRo.CALLAREL.SBUtils;

namespace ElveRo.PcdWebServerSim
{
    public class StationManager : IWebContentProvider, IWebConfigContentProvider, IStationContext
    {
        private const int cWebContentPriority = 4; //higher than web config

        private IStationList m_StationList;
        private PcdWebServerSimMemento m_Settings;
        private ILoader m_Loader;
        private ILogSource m_LogSource;
        /// <summary>
        /// Passed to SetupURIParser when parsing setup request URIs.
        /// </summary>
        private string m_CompID = "ElveRo.CALLAREL.PcdWebServerSim";

        public StationManager(PcdWebServerSimMemento iSettings,
            ILoader iLoader, ILogSource iLogSource)
        {
            m_Loader = iLoader;
            m_LogSource = iLogSource;
            m_Settings = iSettings;

            // This manager is passed as the context only after all three fields are set.
            m_StationList = new StationList(iSettings, this);
        }


        public void Stop()
        {
          m_StationList.RemoveAllStations(false);
        }

        public void AddStation(string name, string group, string type)
        {
            // Every exception is swallowed, so a failed add gives no signal, whereas RemoveStation
            // lets exceptions through.
            try
            {
                SetupCmdAddStation cmd = new SetupCmdAddStation();
                cmd.HandleParameter("STATION", name);
                // GROUP is sent only when given.
                if (group != null) cmd.HandleParameter("GROUP", group);
                cmd.HandleParameter("TYPE", type);
                cmd.Execute(this);
            }
            catch { }
        }

        public void RemoveStation(string name, string group)
        {
            SetupCmdRemoveStation cmd = new SetupCmdRemoveStation();
            cmd.HandleParameter("STATION", name);
            if (group != null) cmd.HandleParameter("GROUP", group);
            cmd.Execute(this);
        }

        public string GetStationType(string name, string group)
        {
            // The name is lower-cased with the invariant culture, as in the request lookups; an
            // unknown station makes GetStation return null, and the call on it then throws
            // NullReferenceException.
            return m_StationList.GetStation(name.ToLower(CultureInfo.InvariantCulture), group).GetStationType();
        }

        #region IWebContentProvider Members

        /// <summary>
        ///   Can handle the web request.
        /// </summary>
        /// <param name="request"> The request. </param>
        /// <param name="lookInRoot"> The look in root. </param>
        /// <returns> </returns>
        public RequestHandableResponse CanHandleWebRequest(IHttpRequest request, bool lookInRoot)
        {
            RequestHandableResponse result = RequestHandableResponse.NotHandable;
            try
            {
                URIParser uriParser = new URIParser();
                // The parser's verdict comes first, and only a Handable result goes on to the
                // station lookup.
                result = uriParser.ParseEx(request.Uri);

                if (RequestHandableResponse.Handable == result)
                {
                    // Web requests always look up with an empty group and a lower-cased name; for
                    // example, "Plant1" is looked up as "plant1".
                    IStation station = m_StationList.GetStation(uriParser.Station.ToLower(CultureInfo.InvariantCulture), "");
                    if (station != null)
                    {
                        // The station's answer is the result, including NotHandable when it is
                        // inactive or the query fails to parse.
                        result = station.CanHandleCommand(uriParser.Command, uriParser.Query);
                    }
                    else
                    {
                        result = RequestHandableResponse.NotHandable;
                    }
                }
            }
            catch (Exception ex)
            {
                // No exception leaves the probe: it is logged and the request is declined.
                result = RequestHandableResponse.NotHandable;
                Globals.Logger.Log(LogMessageType.Error, "Exception withMessage {0}, catched on CanHandleWebRequest", ex.Message);
            }
            return result;
        }

        /// <summary>
        ///   Metodo para la WEB
        /// </summary>
        /// <param name="request"> </param>
        /// <param name="lookInRoot"> </param>
        public void HandleWebRequest(IHttpRequest request, bool lookInRoot)
        {
            string result;
            try
            {
                URIParser uriParser = new URIParser();
                // Uses Parse instead of ParseEx; a parse error here is caught below and sent back
                // as text.
                uriParser.Parse(request.Uri);
                IStation station = m_StationList.GetStation(uriParser.Station.ToLower(CultureInfo.InvariantCulture), "");
                // The station may have been removed since the probe, for example by a setup
                // request in between.
                if (station == null)
                {
                    throw new EResponseException("requested station no more available");
                }
                result = station.HandleCommand(uriParser.Command, uriParser.Query);
            }
            catch (EResponseException ex)
            {
                // The EResponseException message becomes the response body, so these messages
                // double as replies to the client.
                result = ex.Message;
                Globals.Logger.Log(LogMessageType.Error,
                    "EResponseException, Message:{0}, Where:HandleWebRequest(IHttpRequest request, bool lookInRoot)", ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception sends its message and stack trace to the client.
                result = string.Format("unknown error:{0}, stack{1}", ex.Message, ex.StackTrace);
                Globals.Logger.Log(LogMessageType.Error,
                    "Exception,Message:{0}, Where:HandleWebRequest(IHttpRequest request, bool lookInRoot)", ex.Message);
            }
            request.Response.SetHeader("Cache-Control", "no-cache");
            // Uses Encoding.Default, whereas the setup handler below leaves out the encoding
            // argument.
            request.Response.SendStringResponse(result, ".txt", Encoding.Default);
        }

        /// <summary>
        ///   Gets the web content priority.
        /// </summary>
        /// <value> The web content priority. </value>
        public int WebContentPriority
        {
            get { return cWebContentPriority; }
        }

        /// <summary>
        ///   Handles a setup request.
        /// </summary>
        /// <param name="request"> The request. </param>
        public void HandleWebRequest(IHttpRequest request)
        {
            string result = "";
            try
            {
                SetupURIParser uriParser = new SetupURIParser(m_CompID);

                uriParser.Parse(request.Uri);
                // Setup commands go to the station list as a whole, not to a single station.
                result = m_StationList.HandleSetupCommand(uriParser.Command, uriParser.Query);
            }
            catch (EResponseException ex)
            {
                result = ex.Message;
                Globals.Logger.Log(LogMessageType.Error,
                    "EResponseException with Message {0},catched on HandleWebRequest(IHttpRequest request)", ex.Message);
            }
            catch (Exception ex)
            {
                result = string.Format("unknown error:{0}, stack{1}", ex.Message, ex.StackTrace);
                Globals.Logger.Log(LogMessageType.Error,
                    "Exception with Message {0},catched on HandleWebRequest(IHttpRequest request)", ex.Message);
            }
            request.Response.SetHeader("Cache-Control", "no-cache");
            request.Response.SendStringResponse(result, ".txt");
        }

        #endregion IWebContentProvider Members

        #region IWebConfigContentProvider Members

        /// <summary>
        ///   Main pages extenisons.
        /// </summary>
        /// <value> The main page extensions. </value>
        public WebConfigMainPageExtension[] MainPageExtensions
        {
            // No web-config pages are contributed; all three extension properties return null.
            get { return null; }
        }

        /// <summary>
        ///   Settings page extenisons.
        /// </summary>
        /// <value> The settings page extensions. </value>
        public WebConfigExtension[] SettingsPageExtensions
        {
            get { return null; }
        }

        /// <summary>
        ///   Start page extenisons.
        /// </summary>
        /// <value> The start page extensions. </value>
        public WebConfigExtension[] StartPageExtensions
        {
            get { return null; }
        }

        #endregion IWebConfigContentProvider Members

        #region IStationContext Members

        /// <summary>
        /// These explicit implementations are reachable only through IStationContext, not through a
        /// StationManager reference.
        /// </summary>
        ILoader IStationContext.Loader
        {
            get
            {
                return m_Loader;
            }
        }

        IStationList IStationContext.StationList
        {
            get
            {
                return m_StationList;
            }
        }

        #endregion

        #region IStationContext Members

        ILogSource IStationContext.LogSource
        {
            get
            {
                return m_LogSource;
            }
        }

        void IStationContext.Log(LogMessageType type, string fmtMsg, params object[] objects)
        {
            // Logs through the loader's logger tagged with this manager's log source, unlike the
            // request handlers, which use Globals.Logger.
            m_Loader.Logger.Log(m_LogSource, type, fmtMsg, objects);
        }



        #endregion
    }
}
