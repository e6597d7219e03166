/*
 * Splits a request path into an optional station name, the command that follows cgi-bin, and the
 * query without its leading question mark. Parse throws EResponseException for paths it rejects.
 * ParseEx reports them as not handable instead, though its ParseCmd call can still throw. The
 * results are read through the Station, Command and Query properties after parsing.
 */
using System;
using ZALRIVO.CS.Core.Interfaces.WebServer;
namespace ZALRIVO.CS.PcdWebServerSim 
{
    public class URIParser
    {
        private string m_Station = "";
        private string m_Command = "";
        private string m_Query = "";
        /// <summary>
        /// Path segments from the last parse. ParseCmd reads them, so Parse or ParseEx must run
        /// first.
        /// </summary>
        private string[] m_SubPaths;
        #region public
        public void ParseCmd(int iCmdIndex) {
            // The command must be the last segment, directly after cgi-bin. For
            // "/pcd1/cgi-bin/run" the segments are "", "pcd1", "cgi-bin" and "run": cgi-bin is at
            // index 2, Length-2 is 2, and the command is "run". A trailing slash adds an empty
            // last segment, which gives an empty command.
            if (iCmdIndex != m_SubPaths.Length - 2)
            {
                throw new EResponseException("URI contains an invalid command");
            }
            m_Command = m_SubPaths[iCmdIndex + 1];
        }
       

        public void Parse(Uri iUri)
        {
            // LocalPath starts with '/', so the first segment is always empty and cgi-bin can only
            // be accepted at index 1 or 2.
            m_SubPaths = iUri.LocalPath.Split('/');
            
            int index = -1;
            // find index of cgi-bin
            for ( int i=0; i < m_SubPaths.Length; i++)
            {
                if ("cgi-bin" == m_SubPaths[i])
                {
                    index = i;
                    break;
                }
            }
            // Index 1 means the path has no station segment. Index 2 takes the segment before
            // cgi-bin as the station name. Deeper paths such as "/a/b/cgi-bin/x" are rejected.
            switch (index)
            {
                case 1:
                    // uri without station reference: localhost:port/cgi-bin/command
                    m_Station = "";
                    ParseCmd(index);
                    break;
                case 2:
                    // uri with station reference: localhost:port/{station}/cgi-bin/command
                    m_Station = m_SubPaths[index - 1];
                    ParseCmd(index);
                    break;
                case -1:
                    // uri without cgi-bin?
                    throw new EResponseException("URI without command");
                default:
                    throw new EResponseException("URI contains an invalid station specification");
            }

            //uri contains query part
            int queryStart = iUri.Query.IndexOf('?');
            if (queryStart >= 0)
            {
                m_Query = iUri.Query.Substring(queryStart + 1);
            }
            else
            {
                m_Query = iUri.Query;
            }

        }

        public RequestHandableResponse ParseEx(Uri iUri)
        {
            RequestHandableResponse isHandable = RequestHandableResponse.cHandable;
            m_SubPaths = iUri.LocalPath.Split('/');

            int index = -1;
            // find index of cgi-bin
            for (int i = 0; i < m_SubPaths.Length; i++)
            {
                if ("cgi-bin" == m_SubPaths[i])
                {
                    index = i;
                    break;
                }
            }
            // A missing cgi-bin or one at any index other than 1 or 2 sets not handable instead of
            // throwing. Command and Query are then left unset.
            switch (index)
            {
                case 1:
                    // uri without station reference: localhost:port/cgi-bin/command
                    m_Station = "";
                    ParseCmd(index);
                    break;
                case 2:
                    // uri with station reference: localhost:port/{station}/cgi-bin/command
                    m_Station = m_SubPaths[index - 1];
                    ParseCmd(index);
                    break;
                case -1:
                    // uri without cgi-bin?
                    isHandable = RequestHandableResponse.cNotHandable;
                    break;
                default:
                    isHandable = RequestHandableResponse.cNotHandable;
                    break;
            }
            if (RequestHandableResponse.cHandable == isHandable)
            {
                if (index == m_SubPaths.Length - 2)
                {
                    m_Command = m_SubPaths[index + 1];
                }
                else
                {
                    isHandable = RequestHandableResponse.cNotHandable;
                }
            }

            if (RequestHandableResponse.cHandable == isHandable)
            {
                //uri contains query part
                int queryStart = iUri.Query.IndexOf('?');
                if (queryStart >= 0)
                {
                    m_Query = iUri.Query.Substring(queryStart + 1);
                }
                else
                {
                    m_Query = iUri.Query;
                }
            }

            return isHandable;
        }


        public string Station
        {
            get { return m_Station; }
        }
        public string Command
        {
            get { return m_Command; }
        }
        public string Query
        {
            get { return m_Query; }
        }
        #endregion
    }
}
