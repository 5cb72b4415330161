/*
 * Holds what an upload or download run needs: target devices, chosen option, backup flag and
 * firmware checker.
 */
#region

using System.Collections.Generic;

#endregion

namespace FCU_Updater.Classes
{
    public class UploadDownloadProperties
    {
        public List<FcuDevice> ListOfDevices { get; set; }

        public UploadOption Option { get; set; }

        public bool PerformBackups { get; set; }

        public FirmwareChecker FirmwareChecker { get; set; }
    }
}
