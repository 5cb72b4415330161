/*
 * Command codes written to register 0. Each ends in 0xFF with the command number in the high byte,
 * as RESET_DEVICE is 0x01FF.
 */
using EVMEMEX.Modbus;


namespace FCU_Updater.Helpers
{
    public enum SpecialCommands
    {
        RESET_DEVICE = 0x01FF,
        RELOAD_SETTINGS = 0x02FF,
        DEFAULT_SETTINGS = 0x03FF,
        BOOTLOADER = 0x04FF,
        SAVE_APPLICATION = 0x05FF,
        COPY_FROM_NV_TO_DEFAULT = 0x06FF,
        COPY_FROM_DEFAULT_TO_NV = 0x07FF,
        COPY_FROM_NV_TO_USER = 0x08FF,
        COPY_FROM_USER_TO_NV = 0x09FF,
        SET_ALL_NV_IN_AUTO = 0x0AFF,
    }
}
