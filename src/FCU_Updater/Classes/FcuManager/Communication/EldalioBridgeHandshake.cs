/*
 * Unlocks a bridge at Modbus address 1 by answering its challenge. Perform first reads the product
 * code. Only when that code names the bridge does it read sixteen coded bytes, decrypt them with
 * AES and write the first eight decoded bytes back. The three steps run in that fixed order on one
 * open connection. If the bridge check fails for any reason, the whole handshake is skipped
 * without error.
 */
using EVMEMEX.Modbus;

using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace FCU_Updater.Classes.FcuManager.Communication
{
    static class EldalioBridgeHandshake
    {
        /// <summary>
        /// Every read and write in the handshake goes to this node.
        /// </summary>
        const byte BRIDGE_MAC_ADDRESS = 1;

        public static void Perform(Modbus modbus)
        {
            if (!IsDeviceEldalioBridge(modbus, BRIDGE_MAC_ADDRESS))
                return;

            AskForCodedRegisters(modbus, BRIDGE_MAC_ADDRESS, out byte[] codedMessage);

            DecodeEldalioBridgeMessage(codedMessage, initializationVector: null, out byte[] decodedMessage);

            SendDecodedRegisters(modbus, BRIDGE_MAC_ADDRESS, decodedMessage);
        }

        /// <summary>
        /// Only the low byte of register 0 is compared, so 127 matches; a bridge reporting the
        /// bootloader bit (255) would not. Any exception, such as no reply, counts as no bridge.
        /// </summary>
        private static bool IsDeviceEldalioBridge(Modbus modbus, byte macAddress)
        {
            try
            {
                modbus.ReadHoldingRegisters(macAddress, registerAddress: 0, registerCount: 1, out ushort[] regValues);

                if ((byte)regValues[0] == ProductTypes.eldaLio_MODBUS_BRIDGE) return true;
                else return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Registers 1..8 are split high byte first, so register values 0x1234, 0x5678 become bytes
        /// 12 34 56 78, giving a 16-byte message, one AES block.
        /// </summary>
        private static void AskForCodedRegisters(Modbus modbus, byte macAddress, out byte[] codedMessage)
        {
            modbus.ReadHoldingRegisters(macAddress, registerAddress: 1, registerCount: 8, out ushort[] regValues);

            List<byte> bytesList = new List<byte>();
            for (int i = 0; i < regValues.Length; i++)
            {
                var regVal = regValues[i];
                bytesList.Add((byte)(regVal >> 8));
                bytesList.Add((byte)(regVal));
            }

            codedMessage = bytesList.ToArray();
        }

        private static void DecodeEldalioBridgeMessage(byte[] codedMessage, byte[] initializationVector, out byte[] decodedMessage)
        {
            // Fixed 128-bit key shared with the bridge.
            byte[] sharedKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            var aes = new AesManaged();

            aes.KeySize = 128;
            aes.Key = sharedKey;
            // A null IV argument leaves sixteen zero bytes; Perform always passes null.
            aes.IV = new byte[16];
            if (initializationVector != null)
                aes.IV = initializationVector;

            var memoryStream = new MemoryStream();

            var cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(codedMessage, 0, codedMessage.Length);
            // Close flushes the final block. With AesManaged's default CBC mode and PKCS7 padding,
            // the padding is checked and stripped here, so a bad block throws and the output can
            // be shorter than 16 bytes.
            cryptoStream.Close();

            decodedMessage = memoryStream.ToArray();
        }

        /// <summary>
        /// Packs decoded bytes 0..7, high byte first, into four registers and writes them to
        /// registers 9..12. The decoded message must hold at least eight bytes or indexing throws.
        /// </summary>
        private static void SendDecodedRegisters(Modbus modbus, byte macAddress, byte[] decodedBytes)
        {
            ushort[] registerValues = new ushort[4];

            for (int i = 0; i < 4; i++)
            {
                ushort value = (ushort)(decodedBytes[2 * i] << 8);
                value += decodedBytes[(2 * i) + 1];
                registerValues[i] = value;
            }

            modbus.WriteMultipleRegisters(macAddress, registerAddress: 9, registerCount: 4, registerValues);
        }
    }
}
