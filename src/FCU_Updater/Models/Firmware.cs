using System;
using System.Collections.Generic;

namespace FCU_Updater.Models
{
    /// <summary>
    /// One firmware entry of a catalogue; each device type fills only its own paths.
    /// </summary>
    public class Firmware
    {
        public Version MinHwVersion { get; set; }
        public string LPFirmwarePath { get; set; }
        public string CPfirmwarePath { get; set; }
        public string TPFirmwarePath { get; set; }
        public string FirmwareWithApplication { get; set; }
        public string FirmwareWithoutApplication { get; set; }
        public string FCU18firmware { get; set; }
        public string DefaultApplication { get; set; }
        public Dictionary<string, string> Manifests { get; } = new Dictionary<string, string>();
    }
}
