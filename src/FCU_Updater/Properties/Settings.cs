using System.Collections.Specialized;
using System.Configuration;

namespace FCU_Updater.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Folders of the projects opened last, the newest at the end.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection RecentProjects
        {
            get { return (StringCollection)this["RecentProjects"]; }
            set { this["RecentProjects"] = value; }
        }

        /// <summary>
        /// OpenProject changes RecentProjects in place, and Mono saves a collection changed that
        /// way as empty; assigning it again makes the save write the current list.
        /// </summary>
        public override void Save()
        {
            this["RecentProjects"] = RecentProjects;
            base.Save();
        }
    }
}
