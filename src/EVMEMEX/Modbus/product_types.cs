namespace EVMEMEX.Modbus
{
    public class product_types
    {
        /*** eldaLio sales product codes ***/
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

        /// <summary>
        /// Every product code here is at most 127, so masking with 0x7F strips the bootloader bit
        /// and recovers the base type.
        /// </summary>
        public const int DEVICE_TYPE_MASK = 0x7F;
        public const int BOOTLOADER_BIT_ON = 0x80;

        /// <summary>
        /// Adding 0x80 equals setting bit 7 only while the code is below 128, so eldaLio_8U (84)
        /// becomes 212. Passing a code that already has the bit set gives a value over 255, not a
        /// bootloader code.
        /// </summary>
        public int bootloader(int product_type)
        {
            return product_type + BOOTLOADER_BIT_ON;
        }
    }
}
