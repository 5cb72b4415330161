/*
 * A 2048-byte buffer with a separate length; the copy constructor gives the copy its own new
 * array.
 */
using System;
using System.Windows.Forms;

using EVMEMEX;

namespace FCU_Updater.Classes
{
    /*********************** usbData ************************/
    public class UsbData
    {
        public byte[] data;
        public int len;

        public UsbData()
        {
            data = new byte[2048];
        }

        public UsbData(UsbData obj)
        {
            data = new byte[2048];
            // Copies all 2048 bytes whatever len is, so obj.data needs at least 2048 bytes.
            Array.Copy(obj.data, data, 2048);
            len = obj.len;
        }
    }
}
