/*
 * Callback signature receiving the index of the device whose backup changed.
 */
namespace FCU_Updater.Classes
{
    public delegate void BackupChangedEventHandler(int deviceIndex);
}
