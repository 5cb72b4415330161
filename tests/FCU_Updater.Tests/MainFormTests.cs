/*
 * Drives the main window end to end against a simulated bus and the test firmware server. Each
 * test gets a fresh server, a bus with an FCU at address 2 on 2.3 and an FCU18 at address 3 on
 * 2.3.5, a project configuration reaching that bus over Modbus TCP, and a shown window whose
 * startup firmware check has finished. Tests load the project into the window, run an upload
 * option directly, and then read the files the simulated controllers received or the backups the
 * reloaded project lists.
 */
using FcuBusSimulator;
using FCU_Updater.Classes;
using FCU_Updater.Helpers;
using FCU_Updater.Widgets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static FCU_Updater.Tests.TestBus;

namespace FCU_Updater.Tests
{
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in order before the constructor, so the program folder is cleared
        /// and the proxy set before the window starts its check.
        /// </summary>
        readonly TestFirmwareServer server = new TestFirmwareServer();
        readonly TestBus bus = new TestBus();
        readonly SimulatedController fcu, fcu18;
        readonly MainForm form;
        readonly string configFile;

        public MainFormTests()
        {
            // The addresses and versions must match the two devices WriteConfig puts in the
            // project.
            fcu = bus.Add(2, "FCU", "2.3");
            fcu18 = bus.Add(3, "FCU18", "2.3.5");
            configFile = Path.Combine(bus.Folder, "project", "config.ELDALIO");
            Directory.CreateDirectory(Path.GetDirectoryName(configFile));
            WriteConfig("ModbusTCP_Gateway");

            // With no message loop here, the window's workers report on the thread pool.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            // Any context already on this thread is cleared as well, since the window would
            // otherwise take that one; both steps must come before new MainForm.
            SynchronizationContext.SetSynchronizationContext(null);
            form = new MainForm();
            form.Show();
            // The window starts with a firmware check; the jobs need its catalogues.
            Control status = Control("lbl_Status");
            // Polls for at most 300 × 50 ms, about 15 seconds, pumping messages so the label can
            // change; it stops at any firmware check status, and the assert then demands the
            // completed one.
            for (int i = 0; i < 300 && !status.Text.StartsWith("Firmware check"); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.Equal("Firmware check: OperationCompleted", status.Text);
        }

        public void Dispose()
        {
            // The server is disposed last, which deletes its folder.
            form.Dispose();
            bus.Dispose();
            server.Dispose();
        }

        /// <summary>
        /// Replaces the whole file each time, so a test can switch the protocol after the
        /// constructor has written it.
        /// </summary>
        void WriteConfig(string protocol) =>
            File.WriteAllText(configFile, "<project><comPort>/dev/null</comPort><baudrate>19200</baudrate><parityBits>None</parityBits><softwareBacnetId>1</softwareBacnetId>" +
                "<protocol>" + protocol + "</protocol><IPAddress>127.0.0.1</IPAddress><portNumber>" + bus.Port + "</portNumber><timeout>300</timeout><automaticBackups>false</automaticBackups>" +
                "<devices><device><name>A</name><macAddress>2</macAddress><firmwareVersion>2.3</firmwareVersion><bacnetId>0</bacnetId></device>" +
                "<device><name>B</name><macAddress>3</macAddress><firmwareVersion>2.3.5</firmwareVersion><bacnetId>0</bacnetId></device></devices><backups/></project>");

        /// <summary>
        /// Single throws when the name matches no control or several, so a renamed control fails
        /// here.
        /// </summary>
        Control Control(string name) => form.Controls.Find(name, true).Single();

        /// <summary>
        /// Loads the config into the window and returns the device list OpenProject built, in which
        /// index 0 is the device at address 2.
        /// </summary>
        List<FcuDevice> Open()
        {
            var project = new OpenProject(configFile, false);
            form.LoadProject(project);
            return project.ListOfDevices;
        }

        /// <summary>
        /// The progress callback ignores every percentage it receives.
        /// </summary>
        void Run(UploadOption option, List<FcuDevice> devices, bool performBackups = false) =>
            form.RunUploadOption(new UploadDownloadProperties { ListOfDevices = devices, Option = option, PerformBackups = performBackups, FirmwareChecker = new FirmwareChecker() }, percentage => { });

        [Fact]
        public void FirmwareAndDefaultApplicationReachEachKind()
        {
            // The FCU receives the firmware that carries its application, while the FCU18 receives
            // firmware and default application as two files at separate paths.
            Run(UploadOption.UploadFirmwareAndDefaultApplication, Open());

            Assert.Equal("FCU 2.4 firmwareWithApplication", File.ReadAllText(fcu.FilePath(SimulatedController.FIRMWARE_FILE)));
            Assert.Equal("FCU18 2.4.1 FCU18firmware", File.ReadAllText(fcu18.FilePath("/system/update/update.bin")));
            Assert.Equal("FCU18 2.4.1 defaultApplication", File.ReadAllText(fcu18.FilePath("/app.sab")));
        }

        [Fact]
        public void OnlyTheDeviceInTheBootloaderGetsFirmwareWithoutApplication()
        {
            // Address 2 enters the bootloader before the project is opened, so it is detected as
            // FCU_BOOT.
            bus.Connect().SendToBootloader(new FcuDevice { MacAddress = 2 });
            var devices = Open();
            Assert.Equal(DeviceType.FCU_BOOT, devices[0].DeviceType);

            Run(UploadOption.UploadFirmwareWithoutApplicationToGetFcuOutOfBootloader, devices);

            Assert.Equal("FCU 2.4 firmwareWithoutApplication", File.ReadAllText(fcu.FilePath(SimulatedController.FIRMWARE_FILE)));
            Assert.False(fcu.InBootloader);
            // The FCU18, never in the bootloader, receives no firmware.
            Assert.False(File.Exists(fcu18.FilePath("/system/update/update.bin")));
        }

        [Fact]
        public void CustomApplicationFollowsTheLatestFirmware()
        {
            // With customApplicationWithFirmware set, the FCU gets the firmware without
            // application and the FCU18 its usual firmware, and both then get the same custom
            // file.
            form.customApplication = Path.Combine(bus.Folder, "custom.sab");
            File.WriteAllBytes(form.customApplication, Bytes(250));
            form.customApplicationWithFirmware = true;

            Run(UploadOption.UploadCustomApplicationAndFirmwareOptionally, Open());

            Assert.Equal("FCU 2.4 firmwareWithoutApplication", File.ReadAllText(fcu.FilePath(SimulatedController.FIRMWARE_FILE)));
            Assert.Equal("FCU18 2.4.1 FCU18firmware", File.ReadAllText(fcu18.FilePath("/system/update/update.bin")));
            Assert.Equal(Bytes(250), File.ReadAllBytes(fcu.FilePath("/app.sab")));
            Assert.Equal(Bytes(250), File.ReadAllBytes(fcu18.FilePath("/app.sab")));
        }

        [Fact]
        public void BackupIsWrittenInTheLayoutOpenProjectReads()
        {
            // Sizes 200 and 300 let each backup be matched to its device.
            File.WriteAllBytes(fcu.FilePath("app.sab"), Bytes(200));
            File.WriteAllBytes(fcu18.FilePath("/app.sab"), Bytes(300));

            Run(UploadOption.BackupApplicationsFromDevices, Open());

            // Reloading the config from disk with backups enabled shows the run both recorded the
            // backups in the project and wrote files OpenProject can find.
            var backups = new OpenProject(configFile, true).BackupList;
            Assert.Equal(new[] { 2, 3 }, backups.Select(backup => (int)backup.MacAddress));
            // Each backup maps a key to a pair of file path and firmware version; the FCU18's is
            // recorded as 2.3.5.
            var fcu18Backup = Assert.Single(backups[1].Backups).Value;
            Assert.Equal(Bytes(300), File.ReadAllBytes(fcu18Backup.Key));
            Assert.Equal(new Version(2, 3, 5), fcu18Backup.Value);
            Assert.Equal(Bytes(200), File.ReadAllBytes(Assert.Single(backups[0].Backups).Value.Key));
        }

        [Fact]
        public void RestoreUploadsTheChosenBackupAfterBackingUpWhatTheDeviceHolds()
        {
            File.WriteAllBytes(fcu.FilePath("app.sab"), Bytes(200));
            // Only the FCU takes part, so exactly one backup exists to choose from.
            var devices = Open().Take(1).ToList();
            Run(UploadOption.BackupApplicationsFromDevices, devices);
            form.chosenBackup = new OpenProject(configFile, true).BackupList[0].Backups.Keys.Single();
            // The device now holds 50 bytes, unlike the 200-byte backup, so both the restore and
            // the backup taken before it can be seen.
            File.WriteAllBytes(fcu.FilePath("app.sab"), Bytes(50));

            Run(UploadOption.RestoreBackupToDevices, devices, performBackups: true);

            Assert.Equal(Bytes(200), File.ReadAllBytes(fcu.FilePath("app.sab")));
            var backups = new OpenProject(configFile, true).BackupList[0].Backups.Values.Select(backup => File.ReadAllBytes(backup.Key).Length);
            // Two backups remain, the chosen 200-byte one and the 50 bytes held before the
            // restore, taken because performBackups is true; sorting makes their order irrelevant.
            Assert.Equal(new[] { 50, 200 }, backups.OrderBy(length => length));
        }

        [Fact]
        public void NVCommandReachesTheSelectedDevice()
        {
            // Loading fills lv_Devices, whose first item is the device at address 2.
            Open();
            ((ListView)Control("lv_Devices")).Items[0].Selected = true;

            form.SendSpecialCommand(SpecialCommands.SET_ALL_NV_IN_AUTO);

            // The command arrives as its ushort value, at the FCU only.
            Assert.Equal(new[] { (ushort)SpecialCommands.SET_ALL_NV_IN_AUTO }, fcu.Commands);
            Assert.Empty(fcu18.Commands);
        }

        [Fact]
        public void ProtocolWithoutALinkIsNotConnected()
        {
            // BACnetMSTP parses as a protocol, but loading it into the window throws
            // NotSupportedException.
            WriteConfig("BACnetMSTP");

            Assert.Throws<NotSupportedException>(() => Open());
        }
    }
}
