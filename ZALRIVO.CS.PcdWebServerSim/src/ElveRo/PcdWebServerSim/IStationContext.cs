#region Using Directives

using ElveRo.CALLAREL.Core.Interfaces.Loader;
using ElveRo.CALLAREL.Core.Interfaces.Logging;

#endregion

namespace ElveRo.PcdWebServerSim
{
	/// <summary>
	/// Die Klasse vereint alle referenzierten Objekte innerhalb einer Station.
	/// </summary>
	public interface IStationContext
	{
		/// <summary>
		/// Bundles the loader, log source and station list that a station reaches through
		/// IStation.StationContext.
		/// </summary>
		ILoader Loader			{ get;	}
		ILogSource LogSource		{ get;	}
		IStationList StationList	{ get;	}

		void Log(LogMessageType type, string fmtMsg, params object[] objects);
	}
}
