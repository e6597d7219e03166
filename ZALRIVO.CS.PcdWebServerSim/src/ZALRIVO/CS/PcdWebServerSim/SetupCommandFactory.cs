using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
    /// <summary>
    /// Maps setup command names from requests to their command classes.
    /// </summary>
    internal class SetupCommandFactory : ClassFactory<SetupCommand>
    {
        ///<summary>
        ///gives a new instance of a setup command
        ///</summary>
        ///<param name="iCommand">command name</param>
        ///<returns>a new instance of the class SetupCommand</returns>
        public SetupCommand GetCommand(string iCommand)
        {
            // SetupCmdAddStation keeps the parsed parameters in fields, so an instance carries the
            // state of the last Create call made on it.
            return GetInstance(iCommand);
        }
        ///<summary>
        ///checks if a command is handleable
        ///</summary>
        ///<param name="iCommand"> command name</param>
        ///<returns></returns>
        public bool CommandSupported(string iCommand)
        {
            return ClassSupported(iCommand);
        }

        ///<summary>
        ///adds a type of a setup command to the list of setup commands handled by the factory class.
        ///</summary>
        ///<param name="iClassName">command name</param>
        ///<param name="iClassType">command class type</param>
        ///
        public void AddCommand(string iClassName, Type iClassType)
        {
            AddClass(iClassName, iClassType);
        }
        /// <summary>
        /// constructor
        /// </summary>
        public SetupCommandFactory()
            : base()
        {
            // Each command's Name constant is the key, so the command name in a request must equal
            // it to be handled.
            AddCommand(SetupCmdAddStation.Name, typeof(SetupCmdAddStation));
            AddCommand(SetupCmdRemoveStation.Name, typeof(SetupCmdRemoveStation));
            AddCommand(SetupCmdGetStations.Name, typeof(SetupCmdGetStations));
            AddCommand(SetupCmdSetStationState.Name, typeof(SetupCmdSetStationState));

            AddCommand(SetupCmdImportData.Name, typeof(SetupCmdImportData));
            AddCommand(SetupCmdRemoveAllStations.Name, typeof(SetupCmdRemoveAllStations));
        }
    }
}
