namespace FCU_Updater.Classes
{
    /// <summary>
    /// Available communication protocols in the BMS-Updater application.
    /// </summary>
    public enum Protocol
    {
        ModbusRTU,
        BACnetMSTP,
        ModbusTCP_Gateway,
        BACnetIP_Gateway,
        USB
    }
}
