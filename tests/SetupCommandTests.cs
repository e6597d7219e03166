/*
 * Drives the setup commands AddStation, GetStations, RemoveStation, SetStationState and
 * RemoveAllStations over HTTP against a RunningCore and checks their "code|text" answers. Each
 * station's /<name>/cgi-bin/readVal.exe shows which data it serves. The station list lives in
 * configuration.xml under the component's stationlist. It is loaded at start and read again by a
 * second CoreLoader after the first one stops. The last test calls the StationManager directly,
 * taken as the web server's first content provider.
 */
using System.IO;
using Xunit;
using ZALRIVO.CS.Core;
using ZALRIVO.CS.PcdWebServerSim;

namespace Tests
{
    /// <summary>
    /// the setup commands over HTTP, the station list in configuration.xml and the StationManager's public calls
    /// </summary>
    [Collection("Core")]
    public class SetupCommandTests
    {
        /// <summary>
        /// Writes R00001 before adding the station; the tests below read it back with R2 = 3. It
        /// returns the directory with a trailing separator, and iQuery is appended raw, for example
        /// "&amp;group=G1".
        /// </summary>
        private static string AddClassic(RunningCore iCore, string iName, string iQuery = "")
        {
            string lDir = iCore.Dir + iName + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(lDir);
            File.WriteAllBytes(lDir + "R00001", StationCommandTests.BigEndian(1, 2, 3));
            Assert.Equal("0|Station successful added", iCore.Setup("AddStation?station=" + iName + "&type=classic&datadir=" + lDir + iQuery));
            return lDir;
        }

        [Fact]
        public void AddStation_AddsAClassicOrXx7StationAndAnswersAnUnsupportedType()
        {
            using (RunningCore lCore = new RunningCore())
            {
                // A station added as "PLC1" answers under /plc1, and a later "plc1" counts as a
                // duplicate.
                AddClassic(lCore, "PLC1");
                // The type is matched regardless of case, and adding an XX7 station creates its
                // data directory.
                Assert.Equal("0|Station successful added", lCore.Setup("AddStation?station=plc7&type=XX7&datadir=" + lCore.Dir + "plc7"));
                Assert.True(Directory.Exists(lCore.Dir + "plc7"));
                Assert.Equal("3", lCore.Get("/plc1/cgi-bin/readVal.exe?PDP,,R2"));

                // An unsupported type answers code 1, while a duplicate name answers code 3 with
                // the reason.
                Assert.Equal("1|Unsupported station type", lCore.Setup("AddStation?station=plc2&type=s7&datadir=" + lCore.Dir));
                Assert.Equal("3|Unknown error: Station with the same name already exists", lCore.Setup("AddStation?station=plc1&type=classic&datadir=" + lCore.Dir));
            }
        }

        [Fact]
        public void GetStations_ListsNameGroupTypeStateAndDirectory()
        {
            using (RunningCore lCore = new RunningCore())
            {
                Assert.Equal("NumberOfStations=0\n", lCore.Setup("GetStations"));
                string lDir1 = AddClassic(lCore, "plc1", "&group=G1");
                Assert.Equal("0|Station successful added", lCore.Setup("AddStation?station=plc7&type=xx7&datadir=" + lCore.Dir + "plc7"));

                // Each line reads name|group|TYPE|state|directory. The group is lowercased, an
                // absent group leaves the field empty, the type is upper case and 1 means active.
                // The xx7 directory was given without a separator and is listed with "/" appended.
                Assert.Equal("NumberOfStations=2\nplc1|g1|CLASSIC|1|" + lDir1 + "\nplc7||XX7|1|" + lCore.Dir + "plc7/\n", lCore.Setup("GetStations"));
            }
        }

        [Fact]
        public void RemoveStation_RemovesItAndItsDataDirectoryAndAnswersAnUnknownStation()
        {
            using (RunningCore lCore = new RunningCore())
            {
                string lDir1 = AddClassic(lCore, "plc1");
                string lDir2 = AddClassic(lCore, "plc2");

                // Without removedatadir the directory stays on disk; with removedatadir=1 it is
                // deleted.
                Assert.Equal("0|Station successful removed", lCore.Setup("RemoveStation?station=plc1"));
                Assert.Equal("0|Station successful removed", lCore.Setup("RemoveStation?station=plc2&removedatadir=1"));
                Assert.True(Directory.Exists(lDir1));
                Assert.False(Directory.Exists(lDir2));
                // A removed station has no provider any more, so its URLs answer 404.
                Assert.Equal("404", lCore.Get("/plc1/cgi-bin/readVal.exe?PDP,,R2"));
                Assert.Equal("NumberOfStations=0\n", lCore.Setup("GetStations"));

                // Removing the same name again answers code 3.
                Assert.Equal("3|Directory could not deleted: unknown station name", lCore.Setup("RemoveStation?station=plc1"));
            }
        }

        [Fact]
        public void SetStationState_StopsAndStartsAnsweringAndReloadsTheData()
        {
            using (RunningCore lCore = new RunningCore())
            {
                string lDir = AddClassic(lCore, "plc1");

                // State 0 stops the station from answering, but it stays in the list with state 0.
                Assert.Equal("0|Station state successful changed", lCore.Setup("SetStationState?station=plc1&state=0"));
                Assert.Equal("404", lCore.Get("/plc1/cgi-bin/readVal.exe?PDP,,R2"));
                Assert.Equal("plc1||CLASSIC|0|" + lDir, lCore.Setup("GetStations").Split('\n')[1]);

                // The file is changed while the station is inactive. An invalid state 2 is
                // answered in the "Command SetStationState:" form.
                File.WriteAllBytes(lDir + "R00001", StationCommandTests.BigEndian(1, 2, 33));
                Assert.Equal("Command SetStationState:1|Command SetStationState:invalid setup parameter: state=2", lCore.Setup("SetStationState?station=plc1&state=2"));
                // Reactivating reloads the data files, so R2 now reads 33.
                Assert.Equal("0|Station state successful changed", lCore.Setup("SetStationState?station=plc1&state=1"));
                Assert.Equal("33", lCore.Get("/plc1/cgi-bin/readVal.exe?PDP,,R2"));

                // another directory, named without a trailing separator
                Directory.CreateDirectory(lCore.Dir + "other");
                File.WriteAllBytes(Path.Combine(lCore.Dir, "other", "R00001"), StationCommandTests.BigEndian(1, 2, 44));
                Assert.Equal("0|Station state successful changed", lCore.Setup("SetStationState?station=plc1&state=0"));
                // A datadir given on reactivation switches the station to that directory, even
                // without a trailing separator, so R2 reads 44.
                Assert.Equal("0|Station state successful changed", lCore.Setup("SetStationState?station=plc1&state=1&datadir=" + lCore.Dir + "other"));
                Assert.Equal("44", lCore.Get("/plc1/cgi-bin/readVal.exe?PDP,,R2"));
            }
        }

        [Fact]
        public void RemoveAllStations_RemovesEveryStationAndAnswersAnUnknownParameter()
        {
            using (RunningCore lCore = new RunningCore())
            {
                string lDir1 = AddClassic(lCore, "plc1");
                string lDir2 = AddClassic(lCore, "plc2");

                // An unknown parameter is answered in the "Command RemoveAllStations:" form.
                Assert.Equal("Command RemoveAllStations:1|Command RemoveAllStations:unknown setup parameter: all", lCore.Setup("RemoveAllStations?all=1"));
                // removedatadirs=1 deletes both data directories.
                Assert.Equal("0|All stations successful removed", lCore.Setup("RemoveAllStations?removedatadirs=1"));
                Assert.Equal("NumberOfStations=0\n", lCore.Setup("GetStations"));
                Assert.False(Directory.Exists(lDir1) || Directory.Exists(lDir2));
            }
        }

        [Fact]
        public void StationList_IsLoadedFromTheConfigurationAtStartAndWrittenOnChange()
        {
            // This directory lies outside RunningCore.Dir, so it is deleted separately at the end.
            string lDir = Directory.CreateTempSubdirectory("pcdsim").FullName + Path.DirectorySeparatorChar;
            File.WriteAllBytes(lDir + "R00001", StationCommandTests.BigEndian(5, 6));
            string lConfiguration = "<configuration><component id=\"ZALRIVO.CS.PcdWebServerSim\"><pcdwebserversim_drv_settings>"
                + "<stationlist><pcd ACTIVE=\"True\" DIRECTORY=\"" + lDir + "\" NAME=\"Saved\" TYPE=\"classic\" />"
                // a station without a directory takes the current one
                + "<pcd ACTIVE=\"False\" DIRECTORY=\"\" NAME=\"here\" TYPE=\"classic\" /></stationlist>"
                + "</pcdwebserversim_drv_settings></component></configuration>";
            // A station listed with an empty DIRECTORY gets the current directory, with a
            // separator appended.
            string lHere = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar;
            using (RunningCore lCore = new RunningCore(lConfiguration))
            {
                // "Saved" is listed as "saved", and ACTIVE="False" gives state 0. R1 reads 6 from
                // the second value written to R00001.
                Assert.Equal("NumberOfStations=2\nsaved||CLASSIC|1|" + lDir + "\nhere||CLASSIC|0|" + lHere + "\n", lCore.Setup("GetStations"));
                Assert.Equal("6", lCore.Get("/saved/cgi-bin/readVal.exe?PDP,,R1"));

                string lAdded = AddClassic(lCore, "plc2");
                // The file is read after the loader stops. It holds the added station with TYPE in
                // upper case and the loaded one under its lowercased name.
                lCore.Loader.Stop();
                string lSaved = File.ReadAllText(RunningCore.ConfigurationPath);
                Assert.Contains("DIRECTORY=\"" + lAdded + "\" NAME=\"plc2\" TYPE=\"CLASSIC\"", lSaved);
                Assert.Contains("NAME=\"saved\"", lSaved);

                // A new loader on the same port reads the file back, with plc2 listed after the
                // loaded stations.
                CoreLoader lRestarted = new CoreLoader(lCore.Port);
                lRestarted.Start(lRestarted);
                try
                {
                    Assert.Equal("NumberOfStations=3\nsaved||CLASSIC|1|" + lDir + "\nhere||CLASSIC|0|" + lHere + "\nplc2||CLASSIC|1|" + lAdded + "\n", lCore.Setup("GetStations"));
                    Assert.Equal("2", lCore.Get("/plc2/cgi-bin/readVal.exe?PDP,,R1"));
                }
                finally
                {
                    // RunningCore.Dispose afterwards still stops the first loader and deletes the
                    // configuration and the temporary directory.
                    lRestarted.Stop();
                }
            }
            Directory.Delete(lDir, true);
        }

        [Fact]
        public void StationManager_AddsTellsTheTypeOfAndRemovesAStation()
        {
            // Stations added with a null directory are placed under this defaultdir.
            string lDefaultDir = Directory.CreateTempSubdirectory("pcdsim").FullName;
            string lConfiguration = "<configuration><component id=\"ZALRIVO.CS.PcdWebServerSim\"><pcdwebserversim_drv_settings>"
                + "<defaultdir path=\"" + lDefaultDir + "\" /></pcdwebserversim_drv_settings></component></configuration>";
            using (RunningCore lCore = new RunningCore(lConfiguration))
            {
                WebServer lWebServer = (WebServer)lCore.Loader.GetComponentByInterface(typeof(ZALRIVO.CS.Core.Interfaces.WebServer.IWebServer));
                // The cast relies on the StationManager being the web server's first content
                // provider.
                StationManager lManager = (StationManager)lWebServer.ContentProviders[0];

                // The second add with a differently cased name does not replace the first: the
                // type stays XX7, and lookup ignores case.
                lManager.AddStation("PLC3", null, "xx7");
                lManager.AddStation("plc3", null, "classic");
                Assert.Equal("XX7", lManager.GetStationType("Plc3", null));
                // A null directory becomes <defaultdir>/plc3/sim, and the directory is created.
                Assert.True(Directory.Exists(Path.Combine(lDefaultDir, "plc3", "sim")));

                lManager.RemoveStation("plc3", null);
                Assert.Equal("NumberOfStations=0\n", lCore.Setup("GetStations"));
                // After removal, asking for the station's type throws EResponseException.
                Assert.Throws<EResponseException>(() => lManager.GetStationType("plc3", null));
            }
            Directory.Delete(lDefaultDir, true);
        }
    }
}
