/*
 * Delegate signatures for data-received and data-sent events.
 */
namespace EVMEMEX.USBHid
{
    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
    public delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}
