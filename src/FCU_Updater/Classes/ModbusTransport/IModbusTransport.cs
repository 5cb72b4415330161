/*
 * Transport contract moving raw PDU frames with a device address; Read takes the expected response
 * length.
 */
namespace FCU_Updater.Classes.ModbusTransport
{
    public interface IModbusTransport
    {
        void Open();
        bool IsOpen();
        void Write(byte deviceAddress, byte[] pduFrame);
        void Read(out byte deviceAddress, out byte[] pduFrame, int expectedResponsePDULength);
        void Close();
    }
}
