/*
 * Drives FCU devices over a Modbus connection: it scans addresses for them, reads type, firmware
 * version, application status and BACnet id into an FcuDevice, and moves firmware and application
 * files to and from them. Every operation goes through the one shared modbus object and splits
 * transfers into chunkSize pieces. The device type set by UpdateDeviceInformation picks the path:
 * FCU and FCU_BOOT use bootloader packet writes and a register-level open/write/close file
 * protocol, while FCU18 uses handle-based file calls. Connect must come first, since it opens the
 * link and runs the bridge handshake.
 */
using FCU_Updater.Classes.FcuManager.Communication;
using FCU_Updater.Classes.Files;
using FCU_Updater.Helpers;

using EVMEMEX.Modbus;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace FCU_Updater.Classes.FcuManager
{
    class FcuModbusManager : IFcuManager
    {
        /// <summary>
        /// Mode characters passed to SendOpenFile for writing and reading the application file.
        /// </summary>
        private const char OPEN_FILE_WRITE_MODE = 'w';
        private const char OPEN_FILE_READ_MODE = 'r';
        /// <summary>
        /// Milliseconds to wait after SAVE_APPLICATION so the device has stored its application
        /// before it is read.
        /// </summary>
        private const int FCU_APPLICATION_SAVE_TIME = 1000;
        /// <summary>
        /// Upper bound in milliseconds on waiting for bootloader mode; with 100 ms polls that is
        /// about 50 checks.
        /// </summary>
        private const int TIME_TO_ENTER_BOOTLOADER = 5000;
        /// <summary>
        /// Also the interval at which a device entering the bootloader is polled.
        /// </summary>
        private const int TIME_AFTER_FILE_UPLOAD = 100;
        /// <summary>
        /// Milliseconds slept after every reset sent by SendResetDevice, before the next request.
        /// </summary>
        private const int TIME_AFTER_RESET_DEVICE = 4000;

        readonly Modbus modbus;
        /// <summary>
        /// Bytes per packet for every upload and download. Being a byte, it is at most 255, and it
        /// also sets the address step between packets.
        /// </summary>
        readonly byte chunkSize;

        public FcuModbusManager(Modbus modbus, byte chunkSize = 128)
        {
            this.modbus = modbus;
            this.chunkSize = chunkSize;
        }

        /// <summary>
        /// The handshake reads registers, so Open must run first; a node at address 1 that is not
        /// the bridge leaves the handshake without effect.
        /// </summary>
        public void Connect()
        {
            modbus.Open();
            EldalioBridgeHandshake.Perform(modbus);
        }

        public void Disconnect()
        {
            modbus.Close();
        }

        /// <summary>
        /// Probes every address from startAddress to stopAddress inclusive and returns the FCUs
        /// that answered. cancel is checked before each address, so setting it ends the scan with
        /// the devices found so far. For start 1 and stop 11, progress at address 6 is 100*5/10 =
        /// 50; a one-address range reports 100 to avoid dividing by zero.
        /// </summary>
        public List<FcuDevice> Discover(int startAddress, int stopAddress, int singleDeviceTimeout, ref bool cancel, Action<int, int> OnReportProgress = null)
        {
            List<FcuDevice> fcuModbusDevices = new List<FcuDevice>();
            for (int macAddress = startAddress; macAddress <= stopAddress; macAddress++)
            {
                if (cancel) break;               
                FcuDevice device = new FcuDevice() { MacAddress = (byte)macAddress };
                if (IsAvailable(device, singleDeviceTimeout))
                    fcuModbusDevices.Add(device);

                int progressPercentage = stopAddress == startAddress
                    ? 100
                    : 100 * (macAddress - startAddress) / (stopAddress - startAddress);
                OnReportProgress?.Invoke(fcuModbusDevices.Count, progressPercentage);
            }

            return fcuModbusDevices;
        }

        /// <summary>
        /// The type is set first because GetFirmwareVersion and the status reads depend on it. An
        /// UNKNOWN type, or any exception on the way, leaves default status information instead of
        /// throwing. The BACnet id is read only when the device is not in its bootloader.
        /// </summary>
        public void UpdateDeviceInformation(FcuDevice device, FirmwareChecker firmwareChecker)
        {
            try
            {
                ushort regValue = ReadDeviceInfo(device);
                SetDeviceType(device, regValue);
                device.UpdateName();

                if (device.DeviceType == DeviceType.UNKNOWN)
                {
                    device.SetDefaultDeviceStatusInformation();
                    return;
                }

                device.FirmwareVersion = GetFirmwareVersion(device);
                device.UpdateFirmwareStatus(firmwareChecker);
                UpdateApplicationStatus(device);

                if (!device.IsBootloader)
                    UpdateDeviceBacnetId(device);
            }
            catch
            {
                device.SetDefaultDeviceStatusInformation();
            }
        }

        /// <summary>
        /// The high byte of register 0 holds the version as two decimal digits. For example, 0x1E6E
        /// gives high byte 30, so version 3.0, while the low byte 0x6E = 110 is the FCU code. An
        /// FCU18 adds register 29 as a third part, so a value of 7 gives 3.0.7.
        /// </summary>
        public Version GetFirmwareVersion(FcuDevice device)
        {
            modbus.ReadHoldingRegisters(device.GetMacAddress(), registerAddress: 0, registerCount: 1, out ushort[] regValues);
            var fmVersion = (regValues[0] >> 8) & 0xFF;
            var fmVersion_1 = fmVersion / 10;
            var fmVersion_2 = fmVersion % 10;

            if (device.DeviceType == DeviceType.FCU18)
            {
                modbus.ReadHoldingRegisters(device.GetMacAddress(), registerAddress: 29, registerCount: 1, out ushort[] regValues_29);
                var fmVersion_3 = regValues_29[0];

                return new Version(fmVersion_1, fmVersion_2, fmVersion_3);
            }

            return new Version(fmVersion_1, fmVersion_2);
        }

        public bool IsInBootloader(FcuDevice device)
        {
            return IsDeviceInBootloader(device.GetMacAddress());
        }

        public void SendToBootloader(FcuDevice device)
        {
            modbus.SendToBootloader(device.GetMacAddress());
        }

        /// <summary>
        /// Accepts the FCU code 110 or its bootloader form 238 in the low byte of register 0; a
        /// null reply or any exception gives false.
        /// </summary>
        public bool IsAvailable(FcuDevice device, int timeout)
        {
            try
            {
                modbus.ReadHoldingRegisters(device.GetMacAddress(), registerAddress: 0, registerCount: 1, out ushort[] values);

                if (values == null) return false;
                if ((values[0] & 0xFF) == ProductTypes.eldaLio_FCU
                    || (values[0] & 0xFF) == (ProductTypes.eldaLio_FCU | ProductTypes.BOOTLOADER_BIT_ON))
                    return true;
            }

            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// An FCU is moved into the bootloader, sent the image packet by packet at byte offsets,
        /// and reset out of the bootloader. An FCU18 gets the image written as its update file and
        /// is then reset. Any other type throws NotSupportedException before anything is sent.
        /// </summary>
        public void UploadFirmware(FcuDevice device, byte[] fileBytes, Action<int> OnReportProgress = null)
        {
            switch (device.DeviceType)
            {
                case DeviceType.FCU:
                case DeviceType.FCU_BOOT:
                    FCUUploadFirmware(fileBytes, OnReportProgress);
                    break;
                case DeviceType.FCU18:
                    FCU18UploadFirmware(fileBytes, OnReportProgress);
                    break;
                default:
                    throw new NotSupportedException();
            }

            void FCUUploadFirmware(byte[] firmwareBytes, Action<int> reportProgress)
            {
                SendDeviceToBootLoader(device.GetMacAddress());
                PrepareFilePackets(firmwareBytes, singlePacketSize: chunkSize, out byte[][] filePackets);
                WriteFirmware(device.GetMacAddress(), filePackets, singlePacketSize: chunkSize, reportProgress);
                SendResetFromBootloader(device.GetMacAddress());
            }

            void FCU18UploadFirmware(byte[] firmwareBytes, Action<int> reportProgress)
            {
                FCU18WriteFile(device.GetMacAddress(), FileConstants.FCU18_UPDATE_FILE_NAME, firmwareBytes, chunkSize, reportProgress);
                SendResetDevice(device.GetMacAddress());
            }
        }

        /// <summary>
        /// Types other than FCU, FCU_BOOT and FCU18 write nothing, but the reset still follows when
        /// restartDevice is true. On any failure the device is reset after a 100 ms pause, whatever
        /// restartDevice says, and the exception is rethrown.
        /// </summary>
        public void UploadApplication(FcuDevice device, byte[] fileContent, Action<int> OnReportProgress = null, bool restartDevice = true)
        {
            try
            {
                switch (device.DeviceType)
                {
                    case DeviceType.FCU:
                    case DeviceType.FCU_BOOT:
                        FCUUploadApplication(fileContent, OnReportProgress);
                        break;
                    case DeviceType.FCU18:
                        FCU18UploadApplication(fileContent, OnReportProgress);
                        break;
                }

                if (restartDevice)
                    SendResetDevice(device.GetMacAddress());
            }
            catch (Exception)
            {
                Thread.Sleep(TIME_AFTER_FILE_UPLOAD);
                SendResetDevice(device.GetMacAddress());
                throw;
            }          

            void FCUUploadApplication(byte[] fileBytes, Action<int> reportProgress)
            {
                SendOpenFile(device.GetMacAddress(), OPEN_FILE_WRITE_MODE, FileConstants.APPLICATION_FILE_NAME);
                PrepareFilePackets(fileBytes, singlePacketSize: chunkSize, out byte[][] filePackets);
                WriteApplication(device.GetMacAddress(), filePackets, singlePacketSize: chunkSize, reportProgress);
                SendCloseFile(device.GetMacAddress());               
            }

            void FCU18UploadApplication(byte[] fileBytes, Action<int> reportProgress)
            {
                FCU18WriteFile(device.GetMacAddress(), FileConstants.FCU18_APPLICATION_FILE_NAME, fileBytes, chunkSize, reportProgress);
            }
        }

        /// <summary>
        /// SAVE_APPLICATION is sent first and its one-second wait runs, so the file read back holds
        /// the device's current application. This happens even for types that then throw
        /// NotSupportedException.
        /// </summary>
        public void DownloadApplication(FcuDevice device, out byte[] fileBytes, Action<int> OnReportProgress = null)
        {
            SendSaveApplication(device.GetMacAddress());

            switch (device.DeviceType)
            {
                case DeviceType.FCU:
                case DeviceType.FCU_BOOT:
                    fileBytes = FCUDownloadApplication(OnReportProgress);
                    break;
                case DeviceType.FCU18:
                    fileBytes = FCU18DownloadApplication(OnReportProgress);
                    break;
                default:
                    throw new NotSupportedException();
            }

            byte[] FCUDownloadApplication(Action<int> reportProgress)
            {
                SendOpenFile(device.GetMacAddress(), OPEN_FILE_READ_MODE, FileConstants.APPLICATION_FILE_NAME);
                ReadFile(device.GetMacAddress(), FileConstants.APPLICATION_FILE_NAME, out byte[] downloadedFileBytes, chunkSize, reportProgress);
                SendCloseFile(device.GetMacAddress());

                return downloadedFileBytes;
            }

            byte[] FCU18DownloadApplication(Action<int> reportProgress)
            {
                // The size is queried before opening because FCU18ReadFile needs it to size its
                // buffer and count chunks.
                var fileSize = modbus.FCU18FileSize(device.GetMacAddress(), FileConstants.FCU18_APPLICATION_FILE_NAME);
                var fileHandler = modbus.FCU18OpenFile(device.GetMacAddress(), FCU18FileOpenFlag.ReadOnly, FileConstants.FCU18_APPLICATION_FILE_NAME);
                var downloadedFileBytes = FCU18ReadFile(device.GetMacAddress(), fileHandler, fileSize, chunkSize, reportProgress);
                modbus.FCU18CloseFile(device.GetMacAddress(), fileHandler);

                return downloadedFileBytes;
            }
        }

        /// <summary>
        /// Writes the DEFAULT_SETTINGS code 0x03FF into register 0 as a command.
        /// </summary>
        public void SetDefault(FcuDevice device)
        {
            byte deviceAddress = device.GetMacAddress();
            modbus.WriteMultipleRegisters(deviceAddress, registerAddress: 0, registerCount: 1, registerValues: new ushort[] { (ushort)SpecialCommands.DEFAULT_SETTINGS });
        }

        /// <summary>
        /// Same register-0 command write as SendResetDevice, but without the 4 s wait afterwards.
        /// </summary>
        public void ResetDevice(FcuDevice device)
        {
            byte deviceAddress = device.GetMacAddress();
            modbus.WriteMultipleRegisters(deviceAddress, registerAddress: 0, registerCount: 1, registerValues: new ushort[] { (ushort)SpecialCommands.RESET_DEVICE });
        }

        public void SendSpecialCommand(FcuDevice device, SpecialCommands command)
        {
            byte deviceAddress = device.GetMacAddress();
            modbus.WriteMultipleRegisters(deviceAddress, registerAddress: 0, registerCount: 1, registerValues: new ushort[] { (ushort)command });
        }

        /// <summary>
        /// Splits the file into ceil(length / size) packets, all full except the last, so 300 bytes
        /// at 128 give 128, 128 and 44. The decimal division keeps the fraction so the ceiling
        /// rounds up; an empty file gives no packets.
        /// </summary>
        private void PrepareFilePackets(byte[] fileBytes, byte singlePacketSize, out byte[][] filePackets)
        {
            var packetNumber = (int)Math.Ceiling((decimal)fileBytes.Length / singlePacketSize);
            filePackets = new byte[packetNumber][];

            int bytesCount = singlePacketSize;

            for (int i = 0; i < packetNumber; i++)
            {
                if (i == packetNumber - 1)
                    bytesCount = fileBytes.Length - i * singlePacketSize;

                filePackets[i] = new byte[bytesCount];
                Array.Copy(fileBytes, i * singlePacketSize, filePackets[i], 0, bytesCount);
            }
        }

        /// <summary>
        /// A low byte of 110 needs a second read of register 28: a subtype of 64536 makes the
        /// device FCU18, and anything else FCU. A low byte of 238 is FCU_BOOT, and every other
        /// value is UNKNOWN.
        /// </summary>
        private void SetDeviceType(FcuDevice device, ushort regValue)
        {
            int deviceType = regValue & 0xFF;
            switch (deviceType)
            {
                case ProductTypes.eldaLio_FCU:
                    ushort subDeviceType = ReadDeviceSubtype(device);
                    device.DeviceType = (subDeviceType == 64536) ? DeviceType.FCU18 : DeviceType.FCU;
                    break;

                case ProductTypes.eldaLio_FCU | ProductTypes.BOOTLOADER_BIT_ON:
                    device.DeviceType = DeviceType.FCU_BOOT;
                    break;

                default:
                    device.DeviceType = DeviceType.UNKNOWN;
                    break;
            }
        }

        /// <summary>
        /// Returns at once if the device already reports bootloader mode. Otherwise it sends the
        /// command, then polls every 100 ms for up to 5 s, ignoring read errors while the device
        /// restarts. It throws if bootloader mode is never seen.
        /// </summary>
        private void SendDeviceToBootLoader(byte macAddress)
        {
            if (IsDeviceInBootloader(macAddress)) return;

            modbus.SendToBootloader(macAddress);

            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < TIME_TO_ENTER_BOOTLOADER)
            {
                Thread.Sleep(TIME_AFTER_FILE_UPLOAD);
                try
                {
                    if (IsDeviceInBootloader(macAddress)) return;
                }
                catch (Exception) { }
            }

            throw new Exception("Unable enter to bootloader.");
        }

        private void SendResetFromBootloader(byte macAddress)
        {
            modbus.ResetFromBootloader(macAddress);
        }

        private void SendOpenFile(byte macAddress, char mode, string filename)
        {
            modbus.SendOpenFile(macAddress, mode, filename);
        }

        private void SendCloseFile(byte macAddress)
        {
            modbus.SendCloseFile(macAddress);
        }

        private void SendResetDevice(byte macAddress)
        {
            modbus.WriteMultipleRegisters(macAddress, registerAddress: 0, registerCount: 1, registerValues: new ushort[] { (ushort)SpecialCommands.RESET_DEVICE });
            Thread.Sleep(TIME_AFTER_RESET_DEVICE);
        }

        private void SendSaveApplication(byte macAddress)
        {
            modbus.WriteMultipleRegisters(macAddress, registerAddress: 0, registerCount: 1, registerValues: new ushort[] { (ushort)SpecialCommands.SAVE_APPLICATION });
            Thread.Sleep(FCU_APPLICATION_SAVE_TIME);
        }

        /// <summary>
        /// Packet i goes to byte address i * singlePacketSize. That matches the split made by
        /// PrepareFilePackets because both use chunkSize. Progress after each packet is 100 * i /
        /// count.
        /// </summary>
        private void WriteFirmware(byte macAddress, byte[][] filePackets, byte singlePacketSize, Action<int> OnReportProgress)
        {
            for (int i = 0; i < filePackets.Length; i++)
            {
                uint packetAddress = (uint)(i * singlePacketSize);
                modbus.SendFilePart_DeviceInBootloader(macAddress, packetAddress, filePackets[i]);
                OnReportProgress?.Invoke(100 * i / filePackets.Length);
            }

            Thread.Sleep(TIME_AFTER_FILE_UPLOAD);
        }

        /// <summary>
        /// Opens the file with flags 0x602 (read-write, create, truncate), so an older file is
        /// replaced, then writes chunks at increasing offsets and closes the handle. With 300 bytes
        /// and chunk 128, progress runs 42, 85, 100; empty content leaves an empty file.
        /// </summary>
        private void FCU18WriteFile(byte deviceAddress, string filename, byte[] fileContent, byte chunkSize, Action<int> OnReportProgress)
        {
            var fileHandler = modbus.FCU18OpenFile(deviceAddress, FCU18FileOpenFlag.ReadWrite | FCU18FileOpenFlag.CreateFileIfNotExist | FCU18FileOpenFlag.TruncateFile,
                filename);

            uint offset = 0;
            while (offset < fileContent.Length)
            {
                uint dataChunkSize = (uint)Math.Min(chunkSize, fileContent.Length - offset);
                byte[] dataChunk = new byte[dataChunkSize];
                Array.Copy(fileContent, offset, dataChunk, destinationIndex: 0, dataChunkSize);
                modbus.FCU18WriteFile(deviceAddress, offset, dataChunk, fileHandler);

                offset += dataChunkSize;
                OnReportProgress?.Invoke((int)(100 * offset) / fileContent.Length);
            }

            modbus.FCU18CloseFile(deviceAddress, fileHandler);
        }

        private void WriteApplication(byte deviceAddress, byte[][] filePackets, byte singlePacketSize, Action<int> OnReportProgress)
        {
            for (int i = 0; i < filePackets.Length; i++)
            {
                uint packetAddress = (uint)(i * singlePacketSize);
                // Unlike WriteFirmware, this firmware-mode command carries the packet length,
                // which fits in a byte because packets never exceed chunkSize.
                modbus.SendFilePart_DeviceInFirmware(deviceAddress, packetAddress, (byte)(filePackets[i].Length), filePackets[i]);
                OnReportProgress?.Invoke(100 * i / filePackets.Length);
            }

            Thread.Sleep(TIME_AFTER_FILE_UPLOAD);
        }

        private ushort ReadDeviceInfo(FcuDevice device)
        {
            modbus.ReadHoldingRegisters(Convert.ToByte(device.MacAddress), registerAddress: 0, registerCount: 1, out ushort[] regValues);
            return regValues[0];
        }

        private ushort ReadDeviceSubtype(FcuDevice device)
        {
            modbus.ReadHoldingRegisters(Convert.ToByte(device.MacAddress), registerAddress: 28, registerCount: 1, out ushort[] regValues);
            return regValues[0];
        }

        private void UpdateApplicationStatus(FcuDevice device)
        {
            // Register 99 is read only when the device supports this status; the raw value is cast
            // to SvmStatus without range checking.
            if (device.IsSVMStatusSupported() == false)
                return;

            modbus.ReadHoldingRegisters(Convert.ToByte(device.MacAddress), registerAddress: 99, registerCount: 1, out ushort[] values);
            device.ApplicationStatus = (SedonaVirtualMachineStatusHelper.SvmStatus)values[0];
        }

        /// <summary>
        /// Reads registers 14 and 15 as one 32-bit instance number; on a little-endian host
        /// register 14 forms the low 16 bits. Both registers at 0xFFFF give uint.MaxValue, which is
        /// treated as unset, and the id becomes 826000 plus the address, so address 5 yields
        /// 826005.
        /// </summary>
        private void UpdateDeviceBacnetId(FcuDevice device)
        {
            modbus.ReadHoldingRegisters(Convert.ToByte(device.MacAddress), registerAddress: 14, registerCount: 2, out ushort[] values);

            if(values.Length != 2) return;

            byte[] bytes = new byte[values.Length * sizeof(ushort)];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            uint device_instance = BitConverter.ToUInt32(bytes, 0);

            if (device_instance == uint.MaxValue)
            {
                device.DeviceBacnetId = 826000u + device.MacAddress;
                return;
            }

            device.DeviceBacnetId = device_instance;
        }

        /// <summary>
        /// True only for low byte 238. Unlike IsAvailable, exceptions from the read reach the
        /// caller, which is why SendDeviceToBootLoader catches them while polling.
        /// </summary>
        private bool IsDeviceInBootloader(byte deviceAddress)
        {
            modbus.ReadHoldingRegisters(deviceAddress, 0, 1, out ushort[] values);

            if (values == null) 
                return false;

            if ((values[0] & 0xFF) == (ProductTypes.eldaLio_FCU | ProductTypes.BOOTLOADER_BIT_ON)) 
                return true;

            return false;
        }

        /// <summary>
        /// Reads the size first, then requests full packets and one short tail. The tail length
        /// fileSize % singlePacketSize equals what remains because every earlier chunk was full, so
        /// 300 bytes at 128 are read as 128, 128 and 44. fileName is used only to get the size.
        /// </summary>
        private void ReadFile(byte deviceAddress, string fileName, out byte[] fileBytes, byte singlePacketSize, Action<int> OnReportProgress)
        {
            int fileSize = this.modbus.ReadFileSize(deviceAddress, fileName);
            List<byte> rawData = new List<byte>();

            uint start_position = 0;
            while (start_position < fileSize)
            {
                byte chunkSize = ((fileSize - start_position) >= singlePacketSize) ? singlePacketSize : (byte)(fileSize % singlePacketSize);
                modbus.SendReadFile(deviceAddress, start_position, chunkSize, out byte[] values);
                rawData.AddRange(values);

                start_position += chunkSize;
                OnReportProgress?.Invoke(100 * (int)start_position / fileSize);
            }

            fileBytes = rawData.ToArray();
        }

        /// <summary>
        /// Fills a buffer of the known size, copying each returned chunk to its own offset; the
        /// last chunk is the remainder.
        /// </summary>
        private byte[] FCU18ReadFile(byte deviceAddress, FCU18FileHandler fileHandler, uint fileSize, byte singlePacketSize, Action<int> OnReportProgress)
        {
            byte[] buffer = new byte[fileSize];
            uint start_position = 0;
            while (start_position < fileSize)
            {
                byte chunkSize = (byte)Math.Min(singlePacketSize, fileSize - start_position);

                modbus.FCU18ReadFile(deviceAddress, start_position, chunkSize, fileHandler)
                    .CopyTo(buffer, start_position);

                start_position += chunkSize;
                OnReportProgress?.Invoke((int)(100 * start_position / fileSize)); 
            }

            return buffer;
        }
    }
}
