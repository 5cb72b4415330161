using FCU_Updater.Helpers;
using System;

namespace FCU_Updater.Classes
{
    /// <summary>
    /// One fan-coil controller of the project, with what was last read from it.
    /// </summary>
    public class FcuDevice
    {
        public string Name { get; set; }
        public UInt16 MacAddress { get; set; }
        public UInt16 SourceNetworkNumber { get; set; }
        public DeviceType DeviceType { get; set; } = DeviceType.UNKNOWN;
        public Version FirmwareVersion { get; set; } = new Version();
        public string FirmwareStatus { get; set; } = string.Empty;
        public SedonaVirtualMachineStatusHelper.SvmStatus ApplicationStatus { get; set; } = SedonaVirtualMachineStatusHelper.SvmStatus.EMPTY_STRING;
        public UInt32 DeviceBacnetId { get; set; }

        public bool IsBootloader => DeviceType == DeviceType.FCU_BOOT;

        public byte GetMacAddress()
        {
            return Convert.ToByte(MacAddress);
        }

        public void UpdateName()
        {
            Name = string.Format("{0}_{1}", DeviceType, MacAddress);
        }

        /// <summary>
        /// Compares the device's firmware with the latest one in the local catalogue.
        /// </summary>
        public void UpdateFirmwareStatus(FirmwareChecker firmwareChecker)
        {
            if (IsBootloader)
            {
                FirmwareStatus = "Bootloader";
                return;
            }

            Version actualVersion = firmwareChecker.GetActualFirmwareVersion(DeviceType);
            FirmwareStatus = actualVersion != null && FirmwareVersion < actualVersion ? "Update available (" + actualVersion + ")" : "Up to date";
        }

        /// <summary>
        /// The Sedona VM status (register 99) exists only where a Sedona VM runs.
        /// </summary>
        public bool IsSVMStatusSupported()
        {
            return DeviceType == DeviceType.FCU || DeviceType == DeviceType.FCU18;
        }

        public void SetDefaultDeviceStatusInformation()
        {
            FirmwareVersion = new Version();
            FirmwareStatus = string.Empty;
            ApplicationStatus = SedonaVirtualMachineStatusHelper.SvmStatus.EMPTY_STRING;
            DeviceBacnetId = 0;
        }
    }
}
