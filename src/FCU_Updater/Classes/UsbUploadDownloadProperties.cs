/*
 * Extends the upload and download settings with a USB HID port, a receive buffer and two
 * auto-reset events, all supplied by the caller and stored as given.
 */
#region

using System.Collections.Generic;
using System.Threading;
using EVMEMEX.USBHid;

#endregion

namespace FCU_Updater.Classes
{
    public class UsbUploadDownloadProperties : UploadDownloadProperties
    {
        /// <summary>
        /// PerformBackups is not assigned here, so it stays false unless it is set after
        /// construction.
        /// </summary>
        public UsbUploadDownloadProperties(List<FcuDevice> listOfDevices, UploadOption option, FirmwareChecker firmwareChecker, USBHid usbHidPort,
            byte[] receivedData, AutoResetEvent receiveDataWait, AutoResetEvent deviceArrived)
        {
            // Set parent class
            ListOfDevices = listOfDevices;
            Option = option;
            FirmwareChecker = firmwareChecker;

            // This class properties
            UsbHidPort = usbHidPort;
            ReceivedData = receivedData;
            ReceiveDataWait = receiveDataWait;
            DeviceArrived = deviceArrived;
        }

        public USBHid UsbHidPort { get; set; }

        public byte[] ReceivedData { get; set; }

        /// <summary>
        /// Being auto-reset, each Set releases one waiting thread and then resets itself.
        /// </summary>
        public AutoResetEvent ReceiveDataWait { get; set; }

        public AutoResetEvent DeviceArrived { get; set; }
    }
}
