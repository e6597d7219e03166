using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
    /// <summary>
    /// an error that is answered to the client with its message
    /// </summary>
    public class EResponseException : Exception
    {
        public EResponseException(string iResponse) : base(iResponse)
        {
        }

        public EResponseException(string iMessage, Exception iInner) : base(iMessage, iInner)
        {
        }

        /// <summary>
        /// iResponse is a composite format string. Literal braces in it must be doubled, or
        /// string.Format throws FormatException.
        /// </summary>
        public EResponseException(string iResponse, params object[] iArgs) : base(string.Format(iResponse, iArgs))
        {
        }
    }
}
