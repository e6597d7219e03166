/*
 * Checks that a setup URI addresses this component, then splits out the command name and the
 * query.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
	public class SetupURIParser 
	{
		private string m_CompID = "";

		private string m_Command = "";
		private string m_Query = "";

		public 	SetupURIParser(string iCompID)
		{
			m_CompID = iCompID;
		}

		public void Parse(Uri iUri)
		{
			string[] lCommands = iUri.LocalPath.Split('/');
			// The path must split into exactly six segments: "", "setup", "comps", "co", the
			// component id and the command. For example, "/setup/comps/co/abc/AddStation" gives
			// the command "AddStation"; a trailing slash adds a seventh segment and fails.
			if (lCommands.Length != 6)
			{
				throw new EResponseException("URI contains an invalid command");
			}

			if (lCommands[0] != "" || lCommands[1] != "setup" || lCommands[2] != "comps" || lCommands[3] != "co" || lCommands[4] != m_CompID)
			{
				throw new EResponseException("URI contains an invalid command");
			}

			m_Command = lCommands[5];
			// Uri.Query starts with '?', which is cut off here; the Query property unescapes the
			// text on every read.
			int lPos = iUri.Query.IndexOf('?');
			if (lPos >= 0)
			{
				m_Query = iUri.Query.Substring(lPos + 1);
			}
			else
			{
				m_Query = iUri.Query;
			}
		}

		public string Command
		{
			get
			{
				return m_Command;
			}
		}

		public string Query
		{
			get
			{
				return Uri.UnescapeDataString(m_Query);
			}
		}
	}
}
