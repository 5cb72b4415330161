/*
 * BACnet address kinds, numbered from None (0) through IPV6 (7).
 */
namespace System.IO.BACnet
{
    public enum BacnetAddressTypes : int
    {
        None = 0,
        IP = 1,
        MSTP = 2,
        Ethernet = 3,
        ArcNet = 4,
        LonTalk = 5,
        PTP = 6,
        IPV6 = 7,
    }
}
