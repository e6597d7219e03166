/*
 * Runs the ImportData setup command end to end against an in-process core. The tests first write
 * values into the S-Bus master server's PcdImage and add a CLASSIC station. They then start an
 * import over one remote-station kind and poll GETSTATE until it stops reporting a read in
 * progress. Finally they read the imported data back through getValues.exe and the station's data
 * files. A second test covers GETSTATE and STOP before any START, an import that fails, and the
 * answers for a station or command that cannot be imported. Every call goes through
 * RunningCore.Setup, which puts the component's setup path in front of the command.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using ZALRIVO.CS.SBMasterUtils;
using ZALRIVO.CS.SBMasterUtils.Interfaces;

namespace Tests
{
    /// <summary>
    /// ImportData: a CLASSIC station's data read from the PCD of the S-Bus master server into its data directory
    /// </summary>
    [Collection("Core")]
    public class ImportDataTests
    {
        /// <summary>
        /// Uses a subdirectory of the core's temporary directory, named after the station, as the
        /// data directory and asserts the success answer. It returns that path with a trailing
        /// separator, so callers can append file names such as "R00001" directly.
        /// </summary>
        private static string AddStation(RunningCore iCore, string iName, string iType)
        {
            Assert.Equal("0|Station successful added", iCore.Setup("AddStation?station=" + iName + "&type=" + iType + "&datadir=" + iCore.Dir + iName));
            return iCore.Dir + iName + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Polls every 50 ms while the state begins with "State=read" and gives up after 20 s. It
        /// returns the last state either way, so a stuck import shows up as a failed assertion in
        /// the caller rather than a hang.
        /// </summary>
        private static string WaitForImport(RunningCore iCore, string iStation)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            string lState;
            do
            {
                // The sleep comes before the first query, so the state is never read at the same
                // moment START returns.
                Thread.Sleep(50);
                lState = iCore.Setup("ImportData?station=" + iStation + "&command=GETSTATE");
            }
            while (lState.StartsWith("State=read") && lWatch.ElapsedMilliseconds < 20000);
            return lState;
        }

        [Theory]
        [InlineData("remotestation=TCPIP&ipaddress=127.0.0.1&tcpport=5050&sbusstation=1")]
        [InlineData("remotestation=FDL&ipaddress=127.0.0.1&tcpport=5050&fdlstation=3&sbusstation=1")]
        [InlineData("remotestation=SERIAL&serialport=COM1&baudrates=B38400&sbusstation=1")]
        [InlineData("remotestation=USB&sbusstation=1")]
        [InlineData("remotestation=PCDOPENDATA&pcdopendata=5553423B31")]
        public void Start_ReadsThePcdIntoTheDataDirectory(string iRemoteStation)
        {
            using (RunningCore lCore = new RunningCore())
            {
                // The PcdImage belongs to the ISBMasterServer component, and the import reads from
                // it, so every write must happen before START.
                PcdImage lPcd = ((ISBMasterServer)lCore.Loader.GetComponentByInterface(typeof(ISBMasterServer))).Pcd;
                lPcd.Registers[5] = 123;
                // Register 16383 is the last one: the register file checked below is 16384 × 4
                // bytes long.
                lPcd.Registers[16383] = -9;
                lPcd.TimersCounters[2] = 77;
                lPcd.Flags[3] = true;
                lPcd.InputsOutputs[9] = true;
                lPcd.Texts[2] = System.Text.Encoding.ASCII.GetBytes("hello");
                lPcd.DataBlocks[4] = new int[] { 7, -8 };
                string lDir = AddStation(lCore, "plc1", "classic");

                // The theory data gives each remote-station kind with its own connection
                // parameters, appended raw to the query.
                Assert.Equal("0|Data import started", lCore.Setup("ImportData?station=plc1&command=START&" + iRemoteStation));
                Assert.Equal("State=data import finished", WaitForImport(lCore, "plc1"));
                // State 1 activates the station, and only then do its cgi-bin URLs answer.
                Assert.Equal("0|Station state successful changed", lCore.Setup("SetStationState?station=plc1&state=1"));

                // The tags are joined by & and so are the answers: R5 gives 123, R16383 gives -9,
                // F3 in binary gives 1, and X2 gives the text. I0/10 gives "1000000000" because I9
                // is the only set element and binary prints the highest address first. DB4
                // elements are joined by ';'.
                Assert.Equal("123&-9&1&1000000000&hello&7;-8", lCore.Get("/plc1/cgi-bin/getValues.exe?PDP,,R5&PDP,,R16383&PDP,,F3,B&PDP,,I0/10,B&PDP,,X2,A&PDP,,DB4.0/2,D"));
                // Each timer/counter takes four bytes, so counter 2 sits at bytes 8 to 12 (2 × 4 =
                // 8).
                Assert.Equal(StationCommandTests.BigEndian(77), File.ReadAllBytes(lDir + "TC0001")[8..12]);
                // Flags and I/O are packed eight per byte: 8192 elements / 8 = 1024 bytes each.
                Assert.Equal(new long[] { 16384 * 4, 1600 * 4, 8192 / 8, 8192 / 8 },
                    new long[] { new FileInfo(lDir + "R00001").Length, new FileInfo(lDir + "TC0001").Length, new FileInfo(lDir + "F0001").Length, new FileInfo(lDir + "IO0001").Length });
            }
        }

        [Fact]
        public void Start_FailsWithoutConnectionDataAndAnswersStationsItCanNotImport()
        {
            using (RunningCore lCore = new RunningCore())
            {
                AddStation(lCore, "plc1", "classic");
                AddStation(lCore, "plc7", "xx7");
                // Before any START, GETSTATE reports "not started" and STOP fails with code 6.
                Assert.Equal("State=Data import not started", lCore.Setup("ImportData?station=plc1&command=GETSTATE"));
                Assert.Equal("6|Failed to stop data import", lCore.Setup("ImportData?station=plc1&command=STOP"));

                // START with MODEM is still accepted; the failure only shows up later through
                // GETSTATE.
                Assert.Equal("0|Data import started", lCore.Setup("ImportData?station=plc1&command=START&remotestation=MODEM"));
                Assert.Equal("State=data imiport failed", WaitForImport(lCore, "plc1"));
                // STOP after a failed import succeeds, and the failed state can still be read
                // afterwards.
                Assert.Equal("0|Data import stopped", lCore.Setup("ImportData?station=plc1&command=STOP"));
                Assert.Equal("State=data imiport failed", lCore.Setup("ImportData?station=plc1&command=GETSTATE"));

                // The same code-3 answer is expected for an xx7 station and for a START that has
                // no remotestation.
                string lNoImporter = "3|Unknown error: Object reference not set to an instance of an object.";
                Assert.Equal(lNoImporter, lCore.Setup("ImportData?station=plc7&command=START&remotestation=USB&sbusstation=1"));
                Assert.Equal(lNoImporter, lCore.Setup("ImportData?station=plc1&command=START"));
                // An unknown command answers code 4 and echoes the command.
                Assert.Equal("4|Unknown command: GO", lCore.Setup("ImportData?station=plc1&command=GO"));
            }
        }
    }
}
