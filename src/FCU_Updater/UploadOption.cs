namespace FCU_Updater
{
    /// <summary>
    /// Numbers are explicit, so adding a member does not renumber the others.
    /// </summary>
    public enum UploadOption
    {
        Unknown = 0,
        /// <summary>Uploads firmware to all devices.</summary>
        UploadFirmware = 1,
        /// <summary>Uploads both firmware and sab application to all devices.</summary>
        UploadFirmwareAndDefaultApplication = 2,
        /// <summary>Uploads selected custom sab application to selected devices.</summary>
        UploadCustomApplicationAndFirmwareOptionally = 3,
        /// <summary>Restore selected backup to selected devices.</summary>
        RestoreBackupToDevices = 4,
        /// <summary>Backups sab application from all devices.</summary>
        BackupApplicationsFromDevices = 5,
        /// <summary>
        /// Values 6 to 9 have no summary and do what their names state.
        /// </summary>
        UploadFirmwareToLP = 6,
        UploadFirmwareToCP = 7,
        UploadFirmwareWithoutApplicationToGetFcuOutOfBootloader = 8,
        UploadFirmwareToTP = 9,
    }
}
