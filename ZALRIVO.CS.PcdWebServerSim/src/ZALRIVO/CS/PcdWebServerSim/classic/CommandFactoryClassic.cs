/*
 * Registers the request names this simulator answers, each bound to a command type closed over the
 * classic PDP types. Lookups through GetCommand must use these exact, case-sensitive names.
 */
namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class CommandFactoryClassic : CommandFactory
    {
        public CommandFactoryClassic()
        {
            AddCommand("OrderValues.exe", typeof(CmdOrderValues<PdpClassic, PdpValueClassic>));
            AddCommand("ReadFile.exe", typeof(CmdReadFile<PdpClassic, PdpValueClassic>));
            AddCommand("readVal.exe", typeof(CmdReadValue<PdpClassic, PdpValueClassic>));
            AddCommand("getValues.exe", typeof(CmdGetValues<PdpClassic, PdpValueClassic>));
            AddCommand("setValues.exe", typeof(CmdSetValues<PdpClassic, PdpValueClassic>));
            AddCommand("writeVal.exe", typeof(CmdWriteValue<PdpClassic, PdpValueClassic>));
            
        }
    }
}
