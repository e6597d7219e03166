/*
 * An exception derived from EResponseException that adds no members; its constructors pass the
 * message, the inner exception or the format arguments unchanged to the base.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class EHTTPException : EResponseException
    {
        public EHTTPException(string iResponse) : base(iResponse)
        {
        }

	    public EHTTPException(string iMessage, Exception iInner) : base (iMessage, iInner)
	    {}

	    public EHTTPException(string iResponse, params object[] iArgs) : base(iResponse, iArgs)
        {
        }
    }
}
