/*
 * Exercises FirmwareChecker against a local TestFirmwareServer. The tests cover a first check that
 * downloads every file, a second that finds nothing new, and a new catalogue version that is
 * detected and then fetched beside the old one. They also cover an unreachable server, the
 * catalogue's answers per device type and FcuDevice's firmware status. xUnit makes a new instance
 * for each test, so each test gets a fresh server that is disposed afterwards. Each asserted file
 * content holds the device, version and catalogue key, or for sedonac.jar its path, so each
 * assertion shows which entry was stored where.
 */
using FCU_Updater.Classes;
using FCU_Updater.Classes.Storage;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using static FCU_Updater.Classes.FirmwareChecker;

namespace FCU_Updater.Tests
{
    public class FirmwareCheckerTests : IDisposable
    {
        readonly TestFirmwareServer server = new TestFirmwareServer();

        public void Dispose() => server.Dispose();

        [Fact]
        public void FirstCheckDownloadsEverythingAndASecondFindsNothingNew()
        {
            var checker = new FirmwareChecker();
            var results = new BlockingCollection<object>();
            // The handler posts the error if the background work failed, otherwise its result.
            // Take therefore waits for the worker and surfaces a failure as an unequal value.
            RunWorkerCompletedEventHandler completed = (sender, e) => results.Add(e.Error ?? e.Result);
            checker.PerformFirmwareCheck(completed);
            Assert.Equal(FirmwareCheckerWorkFinishedMessages.OperationCompleted, results.Take());

            Assert.Equal("sedona/lib/sedonac.jar", File.ReadAllText(Path.Combine(PathHelper.AppPath, "sedona", "lib", "sedonac.jar")));
            Assert.Equal("FCU 2.4 firmwareWithoutApplication", File.ReadAllText(Path.Combine(PathHelper.AppPath, "firmwares", "FCU", "2.4", "firmwareWithoutApplication.bin")));
            Assert.Equal("FCU 2.4 sys", File.ReadAllText(Path.Combine(PathHelper.AppPath, "sedona", "manifests", "sys", "sys.bin")));
            // A new checker also finds the TP file, which rests only on what the first check
            // saved.
            Assert.Equal("TP 1.2 TPFirmwarePath", File.ReadAllText(new FirmwareChecker().TPGetLatestFirmwareFile()));
            // Started again, the same checker checks and reports once.
            checker.PerformFirmwareCheck(completed);
            // Everything is already local after the first run, so the same handler now receives
            // NoNewFirmwares.
            Assert.Equal(FirmwareCheckerWorkFinishedMessages.NoNewFirmwares, results.Take());
            Assert.False(results.TryTake(out _, 1000));
        }

        [Fact]
        public async Task NewVersionOnTheServerIsReportedThenDownloadedBesideTheOld()
        {
            await TestFirmwareServer.Check();
            // Adds FCU 2.5 with its three keys to the catalogue after 2.4 has been stored locally.
            server.WriteCatalogue("FCU", "2.5", "firmwareWithApplication", "firmwareWithoutApplication", "control");

            // onlyCheck reports the new version without fetching it; the following full check then
            // downloads it.
            Assert.Equal(FirmwareCheckerWorkFinishedMessages.NewFirmwaresAvailableToDownload, await TestFirmwareServer.Check(onlyCheck: true));
            Assert.Equal(FirmwareCheckerWorkFinishedMessages.OperationCompleted, await TestFirmwareServer.Check());

            var checker = new FirmwareChecker();
            Assert.Equal(new Version(2, 5), checker.GetActualFirmwareVersion(DeviceType.FCU));
            // The 2.4 file stays available for an explicit choice, while the latest file now
            // resolves to 2.5.
            Assert.Equal("FCU 2.4 firmwareWithoutApplication", File.ReadAllText(checker.FCUGetFirmwareFileForChosenFirmwareVersion(new Version(2, 4))));
            Assert.Equal("FCU 2.5 firmwareWithoutApplication", File.ReadAllText(checker.FCUGetLatestFirmwareFile(false)));
        }

        [Fact]
        public async Task UnreachableServerReportsWhetherTheFilesAreHere()
        {
            IWebProxy serverProxy = WebRequest.DefaultWebProxy;
            // Routing every request through a proxy on a loopback port where nothing is expected
            // to listen makes the server unreachable. The previous proxy is kept so it can be
            // restored.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");

            // Offline, the result tells whether the needed files are present. It is first
            // NoNecessaryFiles, and then, after a check through the real proxy has fetched the
            // files, NoInternetButNecessaryFilesExist.
            Assert.Equal(FirmwareCheckerWorkFinishedMessages.NoNecessaryFiles, await TestFirmwareServer.Check());

            WebRequest.DefaultWebProxy = serverProxy;
            await TestFirmwareServer.Check();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            Assert.Equal(FirmwareCheckerWorkFinishedMessages.NoInternetButNecessaryFilesExist, await TestFirmwareServer.Check(onlyCheck: true));
        }

        [Fact]
        public async Task CatalogueAnswersForTheDeviceTypesItTakes()
        {
            await TestFirmwareServer.Check();
            var checker = new FirmwareChecker();

            Assert.Equal(new Version(2, 4), checker.GetActualFirmwareVersion(DeviceType.SMA4));
            Assert.Equal(new Version(2, 4, 1), checker.GetActualFirmwareVersion(DeviceType.FCU18));
            // FCU_BOOT has no catalogue entry, so asking for its version throws rather than
            // returning a default.
            Assert.Throws<ArgumentOutOfRangeException>(() => checker.GetActualFirmwareVersion(DeviceType.FCU_BOOT));
            Assert.Equal("FCU 2.4 firmwareWithApplication", File.ReadAllText(checker.FCUGetLatestFirmwareFile(true)));
            Assert.Equal("FCU18 2.4.1 FCU18firmware", File.ReadAllText(checker.FCU18GetLatestFirmwareFile()));
            Assert.Equal("FCU18 2.4.1 defaultApplication", File.ReadAllText(checker.FCU18GetLatestApplicationFile()));
            Assert.Equal("FCU18 2.4.1 FCU18firmware", File.ReadAllText(checker.FCU18GetFirmwareFileForChosenFirmwareVersion(new Version(2, 4, 1))));
            // A version the catalogue lacks gives an empty path, not an exception.
            Assert.Equal("", checker.FCU18GetFirmwareFileForChosenFirmwareVersion(new Version(2, 3)));
            Assert.Equal("LP 1.0 firmwarePath", File.ReadAllText(checker.LPGetLatestFirmwareFile()));
            Assert.Equal("CP 1.1 CPfirmwarePath", File.ReadAllText(checker.CPGetLatestFirmwareFile()));
            // Manifests are keyed by name: FCU has control and sys, FCU18 only control, and LP
            // gets an empty dictionary rather than null.
            Assert.Equal(new[] { "control", "sys" }, checker.GetLatestManifestsForDevice(DeviceType.FCU).Keys);
            Assert.Equal(new[] { "control" }, checker.GetLatestManifestsForDevice(DeviceType.FCU18).Keys);
            Assert.Empty(checker.GetLatestManifestsForDevice(DeviceType.LP));
        }

        [Fact]
        public async Task FirmwareStatusComparesWithTheCatalogue()
        {
            await TestFirmwareServer.Check();
            var old = new FcuDevice { DeviceType = DeviceType.FCU, FirmwareVersion = new Version(2, 3) };
            var current = new FcuDevice { DeviceType = DeviceType.FCU18, FirmwareVersion = new Version(2, 4, 1) };

            // Each device's version is compared with the latest catalogue version for its type.
            // FCU 2.3 against 2.4 gives a note naming 2.4, and FCU18 2.4.1 equals the catalogue's
            // 2.4.1.
            old.UpdateFirmwareStatus(new FirmwareChecker());
            current.UpdateFirmwareStatus(new FirmwareChecker());

            Assert.Equal("Update available (2.4)", old.FirmwareStatus);
            Assert.Equal("Up to date", current.FirmwareStatus);
        }
    }
}
