/*
 * Registers the six request names an xx7 station answers, each mapped to a generic command type
 * closed over PdpXx7 and PdpValueXx7, so that GetCommand can supply them by name.
 */
namespace ElveRo.PcdWebServerSim.xx7
{
    public class CommandFactoryXx7 : CommandFactory
    {
        public CommandFactoryXx7()
        {
            AddCommand("OrderValues.exe", typeof(CmdOrderValues<PdpXx7, PdpValueXx7>));
            AddCommand("ReadFile.exe", typeof(CmdReadFile<PdpXx7, PdpValueXx7>));
            AddCommand("readVal.exe", typeof(CmdReadValue<PdpXx7, PdpValueXx7>));
            AddCommand("setValues.exe", typeof(CmdSetValues<PdpXx7, PdpValueXx7>));
            AddCommand("getValues.exe", typeof(CmdGetValues<PdpXx7, PdpValueXx7>));
            AddCommand("writeVal.exe", typeof(CmdWriteValue<PdpXx7, PdpValueXx7>));
        }
    }
}
