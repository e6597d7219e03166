// Stand-in for the core's web-server SDK (ZALRIVO.CS.Core.Interfaces.WebServer and .WebConfig): how a
// component hands its content providers to the core's web server and answers its requests.
using System;
using System.Text;

namespace ZALRIVO.CS.Core.Interfaces.WebServer
{
    public enum RequestHandableResponse
    {
        cNotHandable = 0,
        cHandable = 1,
        NO = cNotHandable,
        YES = cHandable
    }

    public interface IHttpResponse
    {
        void SetHeader(string iName, string iValue);
        void SendStringResponse(string iBody, string iExtension);
        void SendStringResponse(string iBody, string iExtension, Encoding iEncoding);
    }

    public interface IHttpRequest
    {
        Uri Uri { get; }
        IHttpResponse Response { get; }
    }

    public interface IWebContentProvider
    {
        int WebContentPriority { get; }

        RequestHandableResponse CanHandleWebRequest(IHttpRequest request, bool lookInRoot);
        void HandleWebRequest(IHttpRequest request, bool lookInRoot);
    }

    public interface IWebServer
    {
        void AddContentProvider(IWebContentProvider iProvider);
        void RemoveContentProvider(IWebContentProvider iProvider);
    }
}

namespace ZALRIVO.CS.Core.Interfaces.WebConfig
{
    using ZALRIVO.CS.Core.Interfaces.WebServer;

    public class WebConfigExtension
    {
    }

    public class WebConfigMainPageExtension
    {
    }

    /// <summary>
    /// answers the requests below /setup/
    /// </summary>
    public interface IWebConfigContentProvider
    {
        void HandleWebRequest(IHttpRequest request);
    }
}
