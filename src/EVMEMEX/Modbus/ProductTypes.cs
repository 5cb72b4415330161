/*
 * Numeric product codes that devices report in the low byte of holding register 0, plus two masks
 * for that byte. A device running its bootloader reports its code with BOOTLOADER_BIT_ON set. For
 * the FCU code that gives 110 | 128 = 238, which the updater treats as FCU_BOOT. DEVICE_TYPE_MASK
 * (127, 0x7F) keeps the seven code bits without that flag.
 */
namespace EVMEMEX.Modbus
{
    static class ProductTypes
    {
        public const int eldaLio_MIX18 = 50;
        public const int eldaLio_MIX38 = 51;
        public const int eldaLio_MIX18_IP = 52;
        public const int eldaLio_MIX38_IP = 53;
        public const int eldaLio_8I = 81;
        public const int eldaLio_4O = 82;
        public const int eldaLio_4I4O = 83;
        public const int eldaLio_8U = 84;
        public const int eldaLio_4U4O = 85;
        public const int eldaLio_4U4A = 86;
        public const int eldaLio_4TO = 87;
        public const int eldaLio_8I_IP = 91;
        public const int eldaLio_4O_IP = 92;
        public const int eldaLio_4I4O_IP = 93;
        public const int eldaLio_8U_IP = 94;
        public const int eldaLio_4UO_IP = 95;
        public const int eldaLio_4U4A_IP = 96;
        public const int eldaLio_4TO_IP = 97;
        public const int eldaLio_PANEL_AAC20 = 101;
        public const int eldaLio_FCU = 110;
        public const int eldaLio_PANEL_FCU = 111;
        public const int eldaLio_PANEL_TP = 112;
        public const int eldaLio_MODBUS_BRIDGE = 127;
        public const int MOD_ETH = 39;
        public const int DEVICE_TYPE_MASK = 127;
        public const int BOOTLOADER_BIT_ON = 128;
    }
}
