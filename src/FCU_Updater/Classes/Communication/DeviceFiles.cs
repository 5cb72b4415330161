/*
 * Selects which of two device files an operation targets.
 */
namespace FCU_Updater.Classes.Communication
{
    public enum DeviceFiles : int
    {
        Firmware,
        Application,
    }
}
