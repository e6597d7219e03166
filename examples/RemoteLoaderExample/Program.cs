using System;
using ElveRo.CALLAREL.ExternalCore.Loader;

namespace RemoteLoaderExample
{
    /// <summary>
    /// Starts the core out of process (as configuration.xml says), asks it for a pong and shuts it down.
    /// Run it from the repository's root after the build.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] iArgs)
        {
            RemoteLoader lLoader = new RemoteLoader(iArgs);
            lLoader.Start();
            Console.WriteLine(lLoader.SendCommand("ping"));
            lLoader.Shutdown();
        }
    }
}
