/*
 * Contract for working with FCU devices: connection, address scan, reading device information,
 * firmware and application transfer, and single command writes. Callers connect first and fill a
 * device's information before transfers, since the implementation picks its transfer path from the
 * device type.
 */
using FCU_Updater.Classes.FcuManager.Communication;
using FCU_Updater.Helpers;

using System;
using System.Collections.Generic;

namespace FCU_Updater.Classes.FcuManager
{
    public interface IFcuManager
    {
        void Connect();
        void Disconnect();
        void UpdateDeviceInformation(FcuDevice device, FirmwareChecker firmwareChecker);
        void DownloadApplication(FcuDevice device, out byte[] fileBytes, Action<int> OnReportProgress = null);
        void UploadFirmware(FcuDevice device, byte[] fileBytes, Action<int> OnReportProgress = null);
        void UploadApplication(FcuDevice device, byte[] fileContent, Action<int> OnReportProgress = null, bool restartDevice = true);
        void SetDefault(FcuDevice device);
        void ResetDevice(FcuDevice device);
        void SendSpecialCommand(FcuDevice device, SpecialCommands command);
        Version GetFirmwareVersion(FcuDevice device);
        bool IsInBootloader(FcuDevice device);
        void SendToBootloader(FcuDevice device);
        bool IsAvailable(FcuDevice device, int timeout);
        /// <summary>
        /// cancel is passed by reference so the caller can stop the scan between addresses.
        /// </summary>
        List<FcuDevice> Discover(int startAddress, int stopAddress, int singleDeviceTimeout, ref bool cancel, Action<int, int> OnReportProgress = null);
    }
}
