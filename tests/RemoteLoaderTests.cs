/*
 * Tests RemoteLoader and RemoteLogger, with the core run as a separate process. Each test writes
 * configuration.xml with loader and logger settings, which RemoteLoader reads, and Dispose deletes
 * the file after every test. One test starts the Core binary, commands it over the command port,
 * shuts it down, and reads the logger's lines over UDP. The others make Start give up, check
 * argument parsing and the logger's port fallback, and check that the memento's settings survive a
 * round trip through the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElveRo.CALLAREL.ExternalCore.Loader;
using ElveRo.CALLAREL.ExternalCore.RemoteLog;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RemoteLoader and RemoteLogger with the stand-in core started out of process
    /// </summary>
    [Collection("Core")]
    public class RemoteLoaderTests : IDisposable
    {
        /// <summary>
        /// Writes the settings as raw attribute text and replaces any earlier file, including both
        /// component sections.
        /// </summary>
        private static void WriteConfiguration(string iLoaderSettings, string iLoggerSettings)
        {
            File.WriteAllText(RunningCore.ConfigurationPath, "<configuration>"
                + "<component id=\"ElveRo.CALLAREL.ExternalCore.RemoteLoader\"><remote_loader_settings " + iLoaderSettings + " /></component>"
                + "<component id=\"ElveRo.CALLAREL.Logger.RemoteLog.RemoteLogger\"><remote_logger_settings " + iLoggerSettings + " /></component>"
                + "</configuration>");
        }

        /// <summary>
        /// a loader whose Start gave up: nothing answers on its command port
        /// </summary>
        private static RemoteLoader FailedStart(string iLoggerSettings, int iCommandPort = 0)
        {
            // startCore False launches no process, and a fresh free port has no listener. The 300
            // ms startup and 100 ms command timeouts keep the failure quick, and the expected
            // message quotes the 300.
            WriteConfiguration("startCore=\"False\" cmdListenerPort=\"" + (iCommandPort == 0 ? RunningCore.FreePort() : iCommandPort) + "\" coreStartUpTimeout=\"300\" coreCommandTimeout=\"100\"", iLoggerSettings);
            RemoteLoader lLoader = new RemoteLoader(new string[0]);
            Exception lError = Assert.ThrowsAny<Exception>(() => lLoader.Start());
            Assert.Equal("Core did not response withing 300ms giving up.", lError.Message);
            // The loader is returned after the failed Start, so callers can inspect its Logger and
            // settings.
            return lLoader;
        }

        /// <summary>
        /// Connecting succeeds only while something listens on the loopback port; a refused
        /// connection throws SocketException and gives false.
        /// </summary>
        private static bool Answers(int iPort)
        {
            try
            {
                using (TcpClient lClient = new TcpClient())
                {
                    lClient.Connect(IPAddress.Loopback, iPort);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs after every test.
        /// </summary>
        public void Dispose()
        {
            File.Delete(RunningCore.ConfigurationPath);
        }

        [Fact]
        public void Loader_StartsPingsCommandsAndShutsDownTheCoreAndTheLoggerSendsItsLines()
        {
            string lCorePath = Path.Combine(AppContext.BaseDirectory, "Core");
            // The same port goes to the core as --cmdport and to the loader as cmdListenerPort, so
            // the two meet.
            int lCommandPort = RunningCore.FreePort();
            // This ephemeral loopback UDP socket receives the logger's lines, and its port is
            // written into the logger settings.
            using (UdpClient lLog = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Without this timeout, a missing log line would block Receive forever.
                lLog.Client.ReceiveTimeout = 10000;
                WriteConfiguration("startCore=\"True\" corePath=\"" + lCorePath + "\" coreArgs=\"--remote --cmdport=" + lCommandPort + " --port=" + RunningCore.FreePort()
                    + "\" cmdListenerPort=\"" + lCommandPort + "\"", "port=\"" + ((IPEndPoint)lLog.Client.LocalEndPoint).Port + "\"");
                RemoteLoader lLoader = new RemoteLoader(new string[] { "--verbose" });
                lLoader.Start();

                // "ping" is answered "pong", and an unknown command is echoed inside the error
                // text.
                Assert.Equal("pong", lLoader.SendCommand("ping"));
                Assert.Equal("error: unknown command 'status'", lLoader.SendCommand("status"));
                lLoader.Shutdown();

                // Shutdown is not awaited, so the test polls for up to 10 s until the command port
                // refuses connections.
                Stopwatch lWatch = Stopwatch.StartNew();
                while (Answers(lCommandPort) && lWatch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(100);
                }
                Assert.False(Answers(lCommandPort));
                IPEndPoint lFrom = null;
                // Only the text before " --port" is compared. The loop then skips datagrams until
                // the "up and running" line arrives, and a receive timeout throws.
                Assert.Equal("Info|Starting core '" + lCorePath + "' with args '--remote --cmdport=" + lCommandPort, Encoding.ASCII.GetString(lLog.Receive(ref lFrom)).Split(" --port")[0]);
                string lLine;
                do
                {
                    lLine = Encoding.ASCII.GetString(lLog.Receive(ref lFrom));
                }
                while (lLine != "Info|Core is up and running");
            }
        }

        [Fact]
        public void Loader_GivesUpWhenTheCoreDoesNotAnswer()
        {
            // The first case has nothing listening at all.
            FailedStart("port=\"1800\"");

            // a core that takes the connection and never replies
            TcpListener lSilentCore = new TcpListener(IPAddress.Loopback, 0);
            // The second case has a listener that accepts the connection but never answers. The
            // task's 10 s Wait asserts that Start still gives up instead of hanging.
            lSilentCore.Start();
            try
            {
                Assert.True(Task.Run(() => FailedStart("", ((IPEndPoint)lSilentCore.LocalEndpoint).Port)).Wait(10000));
            }
            finally
            {
                // Stopping in finally frees the port even if the assertion fails.
                lSilentCore.Stop();
            }
        }

        [Fact]
        public void Loader_RefusesAnArgumentWithoutDashes()
        {
            // "--port=1" becomes Arguments["port"] = "1", and "--remote" with no value is
            // accepted. A missing "--" or an empty name throws.
            Assert.Equal("1", new RemoteLoader(new string[] { "--port=1", "--remote" }).Arguments["port"]);
            Assert.ThrowsAny<Exception>(() => new RemoteLoader(new string[] { "port=1" }));
            Assert.ThrowsAny<Exception>(() => new RemoteLoader(new string[] { "--" }));
            Assert.ThrowsAny<Exception>(() => new RemoteLoader(new string[] { "--=1" }));
        }

        /// <summary>
        /// 80, 65536 and a non-number all fall back to 1749, and 1024 is kept.
        /// </summary>
        [Theory]
        [InlineData("port=\"80\"", 1749)]
        [InlineData("port=\"65536\"", 1749)]
        [InlineData("port=\"x\"", 1749)]
        [InlineData("port=\"1024\"", 1024)]
        public void Logger_FallsBackToPort1749OutsideTheRange(string iSettings, int iPort)
        {
            // The logger's settings are loaded even though Start throws.
            Assert.Equal(iPort, ((RemoteLogger)FailedStart(iSettings).Logger).Port);
        }

        [Fact]
        public void LoaderSettings_SurviveARoundTripThroughTheConfiguration()
        {
            RemoteLoader lLoader = FailedStart("");
            // Each setter writes to configuration.xml: a second memento reads the values back, and
            // the file contains the new port. CoreStartUpTimeout keeps the 300 written by
            // FailedStart.
            RemoteLoaderMemento lSettings = new RemoteLoaderMemento(lLoader, lLoader);
            lSettings.CoreArgs = "--remote --port=9000";
            lSettings.CommandPort = 1999;
            lSettings.StartCore = true;

            RemoteLoaderMemento lRestored = new RemoteLoaderMemento(lLoader, lLoader);
            Assert.Equal("--remote --port=9000", lRestored.CoreArgs);
            Assert.Equal(1999, lRestored.CommandPort);
            Assert.True(lRestored.StartCore);
            Assert.Equal(300, lRestored.CoreStartUpTimeout);
            Assert.Contains("cmdListenerPort=\"1999\"", File.ReadAllText(RunningCore.ConfigurationPath));
        }
    }
}
