namespace FCU_Updater.Classes
{
    /// <summary>
    /// available device hardware states
    /// </summary>
    public enum DeviceType: int
    {
        FCU,
        /// <summary>
        /// Reported when the type byte is 238, meaning an FCU in bootloader mode.
        /// </summary>
        FCU_BOOT,
        FCU18,
        LP,
        CP,
        TP,
        UNKNOWN,
        SMA4
    }
}
