using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Xunit;
using ZALRIVO.CS.Core;

namespace Tests
{
    /// <summary>
    /// tests that start a core or touch configuration.xml run one after the other
    /// </summary>
    [CollectionDefinition("Core", DisableParallelization = true)]
    public class CoreCollection
    {
    }

    /// <summary>
    /// the stand-in core, started in-process on a free port with a fresh configuration.xml,
    /// and a temporary directory for station data
    /// </summary>
    public sealed class RunningCore : IDisposable
    {
        public const string SetupPath = "/setup/comps/co/ZALRIVO.CS.PcdWebServerSim/";
        private static readonly HttpClient m_Client = new HttpClient();

        public RunningCore(string iConfiguration = null)
        {
            // Delete first so a file left by an earlier test cannot change this start; null starts
            // the core with no configuration at all.
            File.Delete(ConfigurationPath);
            if (iConfiguration != null)
            {
                File.WriteAllText(ConfigurationPath, iConfiguration);
            }
            // Ends with a separator so callers can append a station name directly.
            Dir = Directory.CreateTempSubdirectory("pcdsim").FullName + Path.DirectorySeparatorChar;
            Port = FreePort();
            Loader = new CoreLoader(Port);
            Loader.Start(Loader);
        }

        public static string ConfigurationPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "configuration.xml"); }
        }

        public CoreLoader Loader { get; }
        public int Port { get; }
        public string Dir { get; }

        /// <summary>
        /// The listener is stopped before returning, so another process could take the port before
        /// the caller binds it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            return lPort;
        }

        /// <summary>
        /// the answer's body, or "404" when no provider handles the request
        /// </summary>
        public string Get(string iPathAndQuery)
        {
            HttpResponseMessage lResponse = m_Client.GetAsync("http://127.0.0.1:" + Port + iPathAndQuery).Result;
            // A 404 turns into the string "404" so tests compare strings only. Any other status
            // returns its body unchecked.
            return lResponse.StatusCode == HttpStatusCode.NotFound ? "404" : lResponse.Content.ReadAsStringAsync().Result;
        }

        public string Setup(string iCommand)
        {
            return Get(SetupPath + iCommand);
        }

        public void Dispose()
        {
            // Stop comes before deleting the configuration because stopping writes the station
            // list into it.
            Loader.Stop();
            File.Delete(ConfigurationPath);
            Directory.Delete(Dir, true);
        }
    }
}
