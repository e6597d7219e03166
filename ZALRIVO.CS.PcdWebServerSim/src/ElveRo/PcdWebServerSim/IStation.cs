#region Using Directives

using System.Collections.Generic;
using ElveRo.CALLAREL.Core.Interfaces.WebServer;

#endregion

namespace ElveRo.PcdWebServerSim
{
	public interface IStation
	{
		event DOnStationChanged OnStationChanged;

		/// <summary>
		/// Name and Group together identify a station, matching how IStationList looks stations up.
		/// </summary>
		string Name			{ get; }
		bool Active			{ get; }
		string DataDir			{ get; }
		string Group			{ get; }

		IStationContext StationContext	{ get; }
		
		/// <summary>
		/// The active state and the data directory are set in one call, so they always change
		/// together.
		/// </summary>
		void SetStationState(bool iActive, string iDir);

		bool StartImportData(Dictionary<string, string> iParameters);
		bool StopImportData();
		string ImportDataState		{ get; }

		/// <remarks>
		/// iCommand .. command part of the url  
		/// iQuery   .. query  part of the url   (web/testpage.txt?id=23&field18=add -> iCommand: web/testpage.txt, iQuery: id=23&field18=add)
		/// </remarks>
		RequestHandableResponse CanHandleCommand(string iCommand, string iQuery);
		/// <remarks>
		/// iCommand .. command part of the url  
		/// iQuery   .. query  part of the url   (web/testpage.txt?id=23&field18=add -> iCommand: web/testpage.txt, iQuery: id=23&field18=add)
		/// </remarks>
		string HandleCommand(string iCommand, string iQuery);

		string GetStationType();

		void Close();
	}
}
