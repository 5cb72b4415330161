/*
 * Holds a backup's name and carries no other data.
 */
namespace FCU_Updater.Classes.Backups
{
    public class ProjectBackup
    {
        public string Name { get; set; }
    }
}
