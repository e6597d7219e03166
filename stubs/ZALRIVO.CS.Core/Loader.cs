// Stand-in for the core's loader SDK (ZALRIVO.CS.Core.Interfaces.Loader): what a component gets from the
// program that loads it.
using System;
using ZALRIVO.CS.Core.Interfaces.Component;
using ZALRIVO.CS.Core.Interfaces.Configuration;
using ZALRIVO.CS.Core.Interfaces.Logger;

namespace ZALRIVO.CS.Core.Interfaces.Loader
{
    public delegate void StartedUpHandler();

    public interface ITaskRunner
    {
    }

    public interface ILoader : IComponent
    {
        ILogger Logger { get; }
        IConfiguration Configuration { get; }

        IComponent GetComponentByInterface(Type iType);
    }
}
