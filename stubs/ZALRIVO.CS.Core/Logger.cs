// Stand-in for the core's logging SDK (ZALRIVO.CS.Core.Interfaces.Logger).
using System;
using ZALRIVO.CS.Core.Interfaces.Component;

namespace ZALRIVO.CS.Core.Interfaces.Logger
{
    [Flags]
    public enum LogMessageType
    {
        Debug = 0x1,
        DebugError = 0x2,
        Info = 0x4,
        Warning = 0x8,
        Error = 0x10,
        ERROR = Error,
        Fatal = 0x20,
        Network = 0x40,
        Components = 0x80,
        EStationAdministration = 0x100
    }

    public interface ILogSource
    {
        string ShortLogName { get; }
    }

    public interface ILogger : IComponent
    {
        void Log(ILogSource iSource, LogMessageType iType, string iFormat, params object[] iArgs);
    }
}
