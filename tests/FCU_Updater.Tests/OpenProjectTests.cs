/*
 * Writes project configuration files into a fresh temporary folder for each test and checks what
 * OpenProject reads from them: settings, devices, the protocol mapping, defaults for missing
 * elements, logging of a malformed file, and backups gathered from per-GUID subfolders. One test
 * also round-trips the recent-projects list through the stored application settings.
 */
using FCU_Updater.Classes;
using FCU_Updater.Classes.Storage;
using FCU_Updater.Widgets;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FCU_Updater.Tests
{
    public class OpenProjectTests : IDisposable
    {
        /// <summary>
        /// xUnit creates the class anew for every test, so each test starts with an empty folder,
        /// which Dispose removes.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "fcu-project-" + Guid.NewGuid().ToString("N"));

        public OpenProjectTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string WriteConfig(string body)
        {
            // The folder's name becomes the project name, as the first test checks.
            string path = Path.Combine(folder, "config.ELDALIO");
            File.WriteAllText(path, "<project>" + body + "</project>");
            return path;
        }

        /// <summary>
        /// Settings every config in these tests carries; each test appends protocol, devices and
        /// backups.
        /// </summary>
        const string RequiredSettings = "<comPort>/dev/ttyS0</comPort><baudrate>19200</baudrate><parityBits>Even</parityBits><softwareBacnetId>4194</softwareBacnetId>";

        [Fact]
        public void ReadsSettingsAndDevices()
        {
            // The second device has an empty macAddress and is left out of ListOfDevices, as the
            // Single assert requires.
            var project = new OpenProject(WriteConfig(RequiredSettings +
                "<protocol>ModbusTCP_Gateway</protocol><IPAddress>127.0.0.1</IPAddress><portNumber>1502</portNumber>" +
                "<IPAdapter>eth0</IPAdapter><automaticBackups>False</automaticBackups><timeout>250</timeout><bacnetFileTransferSpeed>Fast</bacnetFileTransferSpeed>" +
                "<devices><device><name>Hall</name><macAddress>7</macAddress><firmwareVersion>2.3</firmwareVersion><bacnetId>826007</bacnetId><sourceNetworkNumber>5</sourceNetworkNumber></device>" +
                "<device><name>Empty</name><macAddress></macAddress></device></devices><backups/>"), false);

            Assert.Equal(("/dev/ttyS0", 19200u, "Even", 4194), (project.ComPort, project.Baudrate, project.ParityBits, project.SoftwareBacnetId));
            Assert.Equal(("127.0.0.1", "1502", "eth0", 250, false, "Fast"), (project.IPAddress, project.PortNumber, project.IPAdapter, project.Timeout, project.AutomaticBackups, project.BacnetFileTransferSpeed));
            Assert.Equal(Protocol.ModbusTCP_Gateway, project.SelectedProtocol);
            Assert.Equal(Path.GetFileName(folder), project.ProjectName);
            var device = Assert.Single(project.ListOfDevices);
            // Each field keeps its own type: ushort for macAddress and sourceNetworkNumber, uint
            // for bacnetId, a two-part Version for firmware.
            Assert.Equal(("Hall", (ushort)7, new Version(2, 3), 826007u, (ushort)5), (device.Name, device.MacAddress, device.FirmwareVersion, device.DeviceBacnetId, device.SourceNetworkNumber));
            Assert.Empty(project.BackupList);
        }

        [Fact]
        public void AbsentElementsGetDefaults()
        {
            var project = new OpenProject(WriteConfig(RequiredSettings +
                "<protocol>ModbusRTU</protocol><devices><device><name>A</name><macAddress>2</macAddress><firmwareVersion>2.3</firmwareVersion><bacnetId>0</bacnetId></device></devices><backups/>"), false);

            // Without these six elements fixed defaults apply, for example timeout 8000 and
            // automatic backups on.
            Assert.Equal(("192.168.1.123", "0", "NONE", 8000, true, "Slow"), (project.IPAddress, project.PortNumber, project.IPAdapter, project.Timeout, project.AutomaticBackups, project.BacnetFileTransferSpeed));
            // A missing sourceNetworkNumber reads as 0.
            Assert.Equal(0, project.ListOfDevices[0].SourceNetworkNumber);
        }

        [Theory]
        [InlineData("ModbusRTU", Protocol.ModbusRTU)]
        [InlineData("BACnetMSTP", Protocol.BACnetMSTP)]
        [InlineData("ModbusTCP_Gateway", Protocol.ModbusTCP_Gateway)]
        [InlineData("BACnetIP_Gateway", Protocol.BACnetIP_Gateway)]
        public void MapsTheProtocolName(string name, Protocol expected)
        {
            // Each protocol text maps to the enum member of the same name.
            var project = new OpenProject(WriteConfig(RequiredSettings + "<protocol>" + name + "</protocol><devices/><backups/>"), false);

            Assert.Equal(expected, project.SelectedProtocol);
        }

        [Fact]
        public void BrokenConfigurationLoadsNoDevicesAndIsLogged()
        {
            string log = Path.Combine(PathHelper.AppPath, "FCU_Updater.log");
            // Only log text written after this offset is searched, so entries from earlier runs
            // cannot satisfy the assert.
            long logLength = File.Exists(log) ? new FileInfo(log).Length : 0;

            // The devices element is never closed, so parsing fails; the constructor then leaves
            // ListOfDevices null instead of throwing.
            var project = new OpenProject(WriteConfig(RequiredSettings + "<protocol>ModbusRTU</protocol><devices>"), false);

            Assert.Null(project.ListOfDevices);
            Assert.Contains("Parse chosen configuration file", File.ReadAllText(log).Substring((int)logLength));
        }

        [Fact]
        public void BackupListGathersEachDevicesBackupsAcrossGuids()
        {
            // The missing GUID has no folder and adds nothing.
            string config = WriteConfig(RequiredSettings + "<protocol>ModbusRTU</protocol><devices/><backups><backup>g1</backup><backup>g2</backup><backup>missing</backup></backups>");
            // g1 lists addresses 7 and 8 but only 7.sab is written, and the single result is
            // address 7, keyed by g1 and g2, each pairing a .sab path with that backup's firmware
            // version.
            WriteBackup("g1", "2.3", 7, 8);
            WriteBackup("g2", "2.4", 7);
            File.WriteAllText(Path.Combine(folder, "g1", "7.sab"), "a");
            File.WriteAllText(Path.Combine(folder, "g2", "7.sab"), "b");
            // Points the shared current project at this folder before the backups are read, since
            // the asserted paths lie under it.
            CurrentProject.GetInstance().ProjectFolder = folder;

            var backups = new OpenProject(config, true).BackupList;

            var backup = Assert.Single(backups);
            Assert.Equal(7, backup.MacAddress);
            Assert.Equal(new Version(2, 3), backup.Backups["g1"].Value);
            Assert.Equal(Path.Combine(folder, "g2", "7.sab"), backup.Backups["g2"].Key);
        }

        [Fact]
        public void RecentProjectsOutlastAReload()
        {
            var settings = Properties.Settings.Default;
            // Start as the program first does, with no list stored.
            settings.RecentProjects = null;
            // Saving and reloading with no list reproduces the program's first start, and the Add
            // below works only if Reload then yields a list.
            settings.Save();
            settings.Reload();
            settings.RecentProjects.Add(folder);
            settings.Save();

            // Reload drops the values held in memory, so finding the folder afterwards shows it
            // was saved.
            settings.Reload();

            Assert.Contains(folder, settings.RecentProjects.Cast<string>());
            // Removes the entry and saves, so the stored settings end without it.
            settings.RecentProjects.Remove(folder);
            settings.Save();
        }

        /// <summary>
        /// Writes &lt;guid&gt;/&lt;guid&gt;.ELDALIO listing each address with one firmware version;
        /// the .sab files are written separately by the test.
        /// </summary>
        void WriteBackup(string guid, string firmwareVersion, params int[] macAddresses)
        {
            Directory.CreateDirectory(Path.Combine(folder, guid));
            string devices = "";
            foreach (int mac in macAddresses)
                devices += "<device><macAddress>" + mac + "</macAddress><firmwareVersion>" + firmwareVersion + "</firmwareVersion></device>";
            File.WriteAllText(Path.Combine(folder, guid, guid + ".ELDALIO"), "<devices>" + devices + "</devices>");
        }
    }
}
