/*
 * Modbus function codes: 0x03 reads holding registers, 0x10 writes multiple registers.
 */
namespace FCU_Updater.Classes.ModbusFrame
{
    public enum FunctionCode : int
    {
        INVALID = 0x00,

        READ_HOLDING_REGISTERS = 0x03,
        WRITE_MULTIPLE_REGISTERS = 0x10,
    }
}
