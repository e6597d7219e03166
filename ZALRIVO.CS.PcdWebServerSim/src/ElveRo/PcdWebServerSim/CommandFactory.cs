/*
 * Wraps the inherited ClassFactory members under command names: fetching a Command by name,
 * checking whether a name is registered, and registering a name with a Type.
 */
using System;

namespace ElveRo.PcdWebServerSim
{
    public class CommandFactory
        : ClassFactory<Command>
    {
        public Command GetCommand(string iCommand)
        {
            return GetInstance(iCommand);
        }
        public bool CommandSupported(string iCommand)
        {
            return ClassSupported(iCommand);
        }

        public void AddCommand(string iClassName, Type iClassType)
        {
            AddClass(iClassName, iClassType);
        }

    }
}
