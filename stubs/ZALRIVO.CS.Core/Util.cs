// Stand-in for the core's utilities (ZALRIVO.CS.Core.Util).
using System;
using System.Text;

namespace ZALRIVO.CS.Core.Util
{
    public static class Environment
    {
        /// <summary>
        /// the folder of the running program
        /// </summary>
        public static string AppPath
        {
            get { return AppContext.BaseDirectory; }
        }
    }

    public static class HttpUtility
    {
        public static string UrlDecode(string iText, Encoding iEncoding)
        {
            return System.Web.HttpUtility.UrlDecode(iText, iEncoding);
        }
    }
}
