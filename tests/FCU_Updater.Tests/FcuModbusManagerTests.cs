/*
 * Drives the FCU Modbus manager against simulated controllers and a bridge on a TestBus. The tests
 * check discovery, device information, firmware and application transfer, special commands, the
 * bridge handshake and error reporting, and in one test real RTU framing through a socat
 * pseudo-terminal pair. xUnit builds a new instance for each test, so every test gets its own bus,
 * and Dispose tears that bus down. bus.Add places a simulated controller at an address and returns
 * it, and bus.Connect gives the manager the test calls.
 */
using EVMEMEX.Modbus;
using FcuBusSimulator;
using FCU_Updater.Classes;
using FCU_Updater.Classes.FcuManager;
using FCU_Updater.Classes.ModbusTransport;
using FCU_Updater.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;
using static FCU_Updater.Tests.TestBus;

namespace FCU_Updater.Tests
{
    public class FcuModbusManagerTests : IDisposable
    {
        readonly TestBus bus = new TestBus();
        /// <summary>
        /// Discover takes this field by ref, so a progress callback that sets it is seen by
        /// Discover before it asks the next address.
        /// </summary>
        bool cancel;

        public void Dispose() => bus.Dispose();

        [Fact]
        public void DiscoverFindsThePresentAddresses()
        {
            bus.Add(2, "FCU", "2.3");
            bus.Add(4, "FCU18", "2.3.5");
            var progress = new List<(int, int)>();

            // Addresses 2 to 5 are four addresses, so the expected percents 0, 33, 66 and 100 are
            // three equal steps, truncated. The count rises at addresses 2 and 4, where the
            // devices sit.
            var found = bus.Connect().Discover(2, 5, 100, ref cancel, (count, percent) => progress.Add((count, percent)));

            Assert.Equal(new[] { 2, 4 }, found.Select(device => (int)device.MacAddress));
            Assert.Equal(new[] { (1, 0), (1, 33), (2, 66), (2, 100) }, progress);
        }

        [Fact]
        public void CancelledDiscoverStopsAfterTheCurrentAddress()
        {
            bus.Add(2, "FCU", "2.3");
            bus.Add(3, "FCU", "2.3");

            // The callback cancels after the first address, so address 3 is never asked even
            // though a device answers there.
            var found = bus.Connect().Discover(2, 3, 100, ref cancel, (count, percent) => cancel = true);

            Assert.Equal(2, Assert.Single(found).MacAddress);
        }

        [Fact]
        public void UpdateDeviceInformationReadsEachKind()
        {
            bus.Add(2, "FCU", "2.3");
            // FCU18 2.4.7 puts 24 in the high byte of register 0 (24 << 8 | 110 = 6254) and 7 in
            // register 29. The instance 4194 fills registers 14 and 15.
            bus.Add(3, "FCU18", "2.4.7", 4194);
            bus.Add(4, "FCU", "2.2");
            var manager = bus.Connect();
            // Address 4 goes to the bootloader before it is read, so its register 0 reads with
            // 0x80 set (110 | 0x80 = 238), which is why it is expected as FCU_BOOT with status
            // "Bootloader" and instance 0.
            manager.SendToBootloader(new FcuDevice { MacAddress = 4 });

            var fcu = Read(manager, 2);
            var fcu18 = Read(manager, 3);
            var boot = Read(manager, 4);

            // Application status 1 comes from register 99, which the simulator sets to 1 for every
            // controller.
            Assert.Equal((DeviceType.FCU, "FCU_2", new Version(2, 3), (SedonaVirtualMachineStatusHelper.SvmStatus)1, 826002u),
                (fcu.DeviceType, fcu.Name, fcu.FirmwareVersion, fcu.ApplicationStatus, fcu.DeviceBacnetId));
            Assert.Equal((DeviceType.FCU18, new Version(2, 4, 7), 4194u), (fcu18.DeviceType, fcu18.FirmwareVersion, fcu18.DeviceBacnetId));
            Assert.Equal((DeviceType.FCU_BOOT, "Bootloader", SedonaVirtualMachineStatusHelper.SvmStatus.EMPTY_STRING, 0u),
                (boot.DeviceType, boot.FirmwareStatus, boot.ApplicationStatus, boot.DeviceBacnetId));
        }

        [Fact]
        public void UploadFirmwareWritesEachKindsImage()
        {
            var fcu = bus.Add(2, "FCU", "2.3");
            var fcu18 = bus.Add(3, "FCU18", "2.3.1");
            var manager = bus.Connect();
            // A write request carries its length in one byte, so at most 255 bytes travel per
            // request, and this 700-byte image needs at least three writes.
            byte[] image = Bytes(700);

            manager.UploadFirmware(Read(manager, 2), image);
            manager.UploadFirmware(Read(manager, 3), image);

            // The FCU receives the image through the bootloader into firmware.bin and must have
            // left the bootloader afterwards. The FCU18 takes the image as a file and gets exactly
            // one command, a reset, in register 0.
            Assert.Equal(image, File.ReadAllBytes(fcu.FilePath(SimulatedController.FIRMWARE_FILE)));
            Assert.False(fcu.InBootloader);
            Assert.Equal(image, File.ReadAllBytes(fcu18.FilePath("/system/update/update.bin")));
            Assert.Equal(new ushort[] { (ushort)SpecialCommands.RESET_DEVICE }, fcu18.Commands);
        }

        [Fact]
        public void UploadedApplicationDownloadsUnchanged()
        {
            var controllers = new[] { bus.Add(2, "FCU", "2.3"), bus.Add(3, "FCU18", "2.3.1") };
            var manager = bus.Connect();
            byte[] application = Bytes(300);

            for (byte address = 2; address <= 3; address++)
            {
                var device = Read(manager, address);
                manager.UploadApplication(device, application);
                manager.DownloadApplication(device, out byte[] downloaded);

                // The FCU names files without a path and the FCU18 by path. FilePath trims the
                // leading slash, so one path checks both kinds. controllers[address - 2] maps
                // addresses 2 and 3 to the array.
                Assert.Equal(application, File.ReadAllBytes(controllers[address - 2].FilePath("/app.sab")));
                Assert.Equal(application, downloaded);
            }
        }

        [Fact]
        public void CommandsReachTheDevice()
        {
            var fcu = bus.Add(2, "FCU", "2.3");
            var manager = bus.Connect();
            var device = new FcuDevice { MacAddress = 2 };

            manager.SetDefault(device);
            manager.ResetDevice(device);
            manager.SendSpecialCommand(device, SpecialCommands.COPY_FROM_NV_TO_USER);
            manager.SendToBootloader(device);

            // No 0x04FF appears, so the bootloader switch must come through function 0x5A, which
            // the simulator handles without recording a command.
            Assert.Equal(new ushort[] { 0x03FF, 0x01FF, 0x08FF }, fcu.Commands);
            Assert.True(manager.IsInBootloader(device));
        }

        [Fact]
        public void DevicesBehindTheBridgeAnswerOnlyAfterTheHandshake()
        {
            bus.Bus.AddBridge();
            bus.Add(2, "FCU", "2.3");
            var modbus = bus.Modbus();
            var manager = new FcuModbusManager(modbus);
            var device = new FcuDevice { MacAddress = 2 };
            modbus.Open();

            // The FCU behind the bridge gives no answer until Connect performs the handshake.
            Assert.False(manager.IsAvailable(device, 0));
            manager.Connect();
            Assert.True(manager.IsAvailable(device, 0));
            var bridge = Read(manager, 1);
            // Read at address 1 reaches the bridge, and its register 0 value of 127 is expected to
            // be reported as UNKNOWN with an empty Version.
            Assert.Equal((DeviceType.UNKNOWN, new Version()), (bridge.DeviceType, bridge.FirmwareVersion));
        }

        [Fact]
        public void ErrorsOfTheDeviceSurfaceAsExceptions()
        {
            bus.Add(2, "FCU", "2.3");
            bus.Add(3, "FCU18", "2.3.1");
            var manager = bus.Connect();

            // The FCU has no app.sab, so it answers the read-open with FS_NO_FILE. The FCU18
            // answers LFS_NOENT for the missing file.
            Assert.Contains("FS_NO_FILE", Assert.ThrowsAny<Exception>(() => manager.DownloadApplication(Read(manager, 2), out _)).Message);
            Assert.Contains("NOENT", Assert.ThrowsAny<Exception>(() => manager.DownloadApplication(Read(manager, 3), out _)).Message);
            // Register 200 lies past the simulator's 128 registers, so function 3 gets exception
            // 2, and the message is expected to name the function code.
            Assert.Contains("FC3", Assert.ThrowsAny<Exception>(() => bus.Modbus().ReadHoldingRegisters(2, registerAddress: 200, registerCount: 1, out _)).Message);
        }

        [Fact]
        public void FirmwareUploadRunsOverRtuThroughAPseudoTerminal()
        {
            string programEnd = Path.Combine(bus.Folder, "ttyProgram"), busEnd = Path.Combine(bus.Folder, "ttyBus");
            var fcu = bus.Add(2, "FCU", "2.3");
            using (var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={programEnd} pty,raw,echo=0,link={busEnd}") { UseShellExecute = false }))
            {
                // socat creates both links shortly after it starts; this loop waits up to 50 × 100
                // ms = 5 s for them to appear.
                for (int i = 0; i < 50 && !(File.Exists(programEnd) && File.Exists(busEnd)); i++)
                    Thread.Sleep(100);
                // The simulator serves one end and the manager opens the other, so every request
                // crosses real RTU framing over the serial port.
                bus.Bus.ServeRtu(busEnd);
                var manager = new FcuModbusManager(new Modbus(new ModbusRtuTransport(programEnd, 19200, Parity.None, 500)));
                manager.Connect();
                byte[] image = Bytes(300);

                manager.UploadFirmware(Read(manager, 2), image);

                Assert.Equal(image, File.ReadAllBytes(fcu.FilePath(SimulatedController.FIRMWARE_FILE)));
                manager.Disconnect();
                socat.Kill();
            }
        }
    }
}
