/*
 * Contract for the collection of IStation objects that IStationContext exposes through
 * StationList; stations are looked up and removed by a name together with a group.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace ElveRo.PcdWebServerSim
{
	public interface IStationList
	{
		void AddStation(IStation iStation, bool iUpdateXMLConfiguration);
		void RemoveStation(String iName, String iGroup, bool iRemoveDataDir);
		void RemoveAllStations(bool iRemoveDataDir);
		IStation GetStation(String iName, String iGroup);
		List<IStation> GetStations();

		string GetDefaultDir(string iStationName);

		#region Commands

		string HandleSetupCommand(string iCommand, string iQuery);

		#endregion
	}
}
