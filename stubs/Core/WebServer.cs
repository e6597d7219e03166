// Stand-in for the core's web server: an HttpListener on 127.0.0.1 that sends /setup/... requests to the
// web-config content provider and every other request to the first content provider, by WebContentPriority
// (highest first), that can handle it; none: 404.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using ZALRIVO.CS.Core.Interfaces.Component;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.WebConfig;
using ZALRIVO.CS.Core.Interfaces.WebServer;

namespace ZALRIVO.CS.Core
{
    public class HttpResponse : IHttpResponse
    {
        private HttpListenerResponse m_Response;

        public HttpResponse(HttpListenerResponse iResponse)
        {
            m_Response = iResponse;
        }

        public void SetHeader(string iName, string iValue)
        {
            m_Response.Headers[iName] = iValue;
        }

        public void SendStringResponse(string iBody, string iExtension)
        {
            SendStringResponse(iBody, iExtension, Encoding.UTF8);
        }

        public void SendStringResponse(string iBody, string iExtension, Encoding iEncoding)
        {
            byte[] lBytes = iEncoding.GetBytes(iBody);
            m_Response.ContentType = (iExtension == ".txt" ? "text/plain" : "application/octet-stream") + "; charset=" + iEncoding.WebName;
            m_Response.ContentLength64 = lBytes.Length;
            m_Response.OutputStream.Write(lBytes, 0, lBytes.Length);
            m_Response.Close();
        }
    }

    public class HttpRequest : IHttpRequest
    {
        private Uri m_Uri;
        private IHttpResponse m_Response;

        public HttpRequest(HttpListenerContext iContext)
        {
            m_Uri = iContext.Request.Url;
            m_Response = new HttpResponse(iContext.Response);
        }

        public Uri Uri
        {
            get { return m_Uri; }
        }

        public IHttpResponse Response
        {
            get { return m_Response; }
        }
    }

    public class WebServer : AComponent, IWebServer
    {
        private int m_Port;
        private HttpListener m_Listener;
        private Thread m_Thread;
        private List<IWebContentProvider> m_Providers = new List<IWebContentProvider>();

        public WebServer(int iPort)
            : base("ZALRIVO.CS.Core.WebServer", "Web Server", 0, true, false)
        {
            m_Port = iPort;
        }

        public IWebContentProvider[] ContentProviders
        {
            get
            {
                lock (m_Providers)
                {
                    return m_Providers.ToArray();
                }
            }
        }

        public void AddContentProvider(IWebContentProvider iProvider)
        {
            lock (m_Providers)
            {
                m_Providers.Add(iProvider);
                m_Providers.Sort((a, b) => b.WebContentPriority.CompareTo(a.WebContentPriority));
            }
        }

        public void RemoveContentProvider(IWebContentProvider iProvider)
        {
            lock (m_Providers)
            {
                m_Providers.Remove(iProvider);
            }
        }

        protected override void DoStart(ILoader iLoader)
        {
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", m_Port));
            m_Listener.Start();
            m_Thread = new Thread(Listen);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        protected override void DoStop()
        {
            m_Listener.Close();
            m_Thread.Join();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext lContext;
                try
                {
                    lContext = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    if (!Handle(new HttpRequest(lContext)))
                    {
                        lContext.Response.StatusCode = 404;
                        new HttpResponse(lContext.Response).SendStringResponse("Not Found", ".txt");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: request {0} failed: {1}", lContext.Request.Url, e.Message);
                    lContext.Response.Abort();
                }
            }
        }

        private bool Handle(IHttpRequest iRequest)
        {
            foreach (IWebContentProvider lProvider in ContentProviders)
            {
                IWebConfigContentProvider lConfigProvider = lProvider as IWebConfigContentProvider;
                if (iRequest.Uri.AbsolutePath.StartsWith("/setup/"))
                {
                    if (lConfigProvider != null)
                    {
                        lConfigProvider.HandleWebRequest(iRequest);
                        return true;
                    }
                }
                else if (lProvider.CanHandleWebRequest(iRequest, false) == RequestHandableResponse.cHandable)
                {
                    lProvider.HandleWebRequest(iRequest, false);
                    return true;
                }
            }
            return false;
        }
    }
}
