/*
 * Binds the generic station to the classic PDP types. It reports CLASSIC as the station type,
 * supplies a new Database_classic and a CommandFactoryClassic, and picks a data importer from the
 * import parameters.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.CS.Core.Interfaces.Logger;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
   public class StationClassic : StationWithDatabase<PdpClassic, PdpValueClassic>
   {

      public const string StationType = "CLASSIC";

      public StationClassic (IStationContext iStationContext, string iStationName) :
         base (iStationContext, iStationName)
      {
      }

      public StationClassic (IStationContext iStationContext, string iStationName, Boolean iActive) :
         base (iStationContext, iStationName, iActive)
      {
      }


      public StationClassic (IStationContext iStationContext, string iStationName, string iDataDir) :
         base (iStationContext, iStationName, iDataDir)
      {
      }

      public StationClassic (IStationContext iStationContext, string iStationName, string iDataDir, Boolean iActive) :
         base (iStationContext, iStationName, iDataDir, iActive)
      {
      }

      public override Database<PdpClassic, PdpValueClassic> GetDatabase ()
      {
         // Returns a new instance on every call; StationWithDatabase.LoadData calls this only
         // while it holds no database.
         return new Database_classic ();
      }

      public override string GetStationType ()
      {
         return StationType;
      }

      protected override CommandFactory GetCommandFactory ()
      {
         return new CommandFactoryClassic ();
      }

      override protected IDataImporter GetDataImporter (Dictionary<string, string> iParameters)
      {
          // Only the presence of the REMOTESTATION key matters and its value is not read. Without
          // the key the result is null.
          if (iParameters.ContainsKey("REMOTESTATION"))
              return new RemoteDataImporter();
          return null;
      }
      
   } // end of class

} // end of namespace
