/*
 * Concrete station reporting type "XX7". It supplies the xx7 command set and an xx7 database, and
 * inherits loading, order-value lists and request handling from StationWithDatabase.
 */
namespace ElveRo.PcdWebServerSim.xx7
{
    public class StationXx7
        : StationWithDatabase<PdpXx7, PdpValueXx7>
    {
        public const string StationType = "XX7";

        public StationXx7(IStationContext iStationContext, string iStationName)
            : base(iStationContext, iStationName)
        {
        }

        public StationXx7(IStationContext iStationContext, string iStationName, bool iActive)
            : base(iStationContext, iStationName, iActive)
        {
        }

        public StationXx7(IStationContext iStationContext, string iStationName, string iDataDir)
            : base(iStationContext, iStationName, iDataDir)
        {
        }

        public StationXx7(IStationContext iStationContext, string iStationName, string iDataDir, bool iActive)
            : base(iStationContext, iStationName, iDataDir, iActive)
        {
        }


        protected override CommandFactory GetCommandFactory()
        {
            // Called from the Station base constructor, before this class's constructor bodies
            // run.
            return new CommandFactoryXx7();
        }

        public override Database<PdpXx7, PdpValueXx7> GetDatabase()
        {
            // Called by LoadData only while no database exists, so later reloads reuse this
            // instance.
            return new DatabaseXx7();
        }
        public override string GetStationType()
        {
            return StationXx7.StationType;
        }
    }
}
