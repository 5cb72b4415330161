/*
 * Records one device's app path and firmware version within a parent project backup, and takes its
 * name from that parent.
 */
using System;

namespace FCU_Updater.Classes.Backups
{
    public class DeviceBackup : IEquatable<DeviceBackup>
    {
        public ProjectBackup ParentBackup { get; }
        public string AppPath { get; }
        public Version FirmwareVersion { get; }

        public string Name => ParentBackup.Name;

        public DeviceBackup(ProjectBackup parentBackup, string appPath, Version firmwareVersion)
        {
            ParentBackup = parentBackup;
            AppPath = appPath;

            FirmwareVersion = firmwareVersion;
        }

        /// <summary>
        /// Identity is the name plus the app path, ignoring the firmware version, so hash-based
        /// collections treat entries that differ only in version as duplicates.
        /// </summary>
        public bool Equals(DeviceBackup other) => other != null && other.Name == this.Name && other.AppPath == this.AppPath;
        public override bool Equals(object obj) => this.Equals(obj as DeviceBackup);
        public override int GetHashCode() => AppPath.GetHashCode() ^ Name.GetHashCode();
    }
}
