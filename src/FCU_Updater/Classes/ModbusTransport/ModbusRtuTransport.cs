using System;
using System.IO;
using System.IO.Ports;

namespace FCU_Updater.Classes.ModbusTransport
{
    /// <summary>
    /// Modbus RTU on a serial port: a frame is the address, the PDU and a CRC-16 sent low byte
    /// first.
    /// </summary>
    public class ModbusRtuTransport : IModbusTransport
    {
        readonly SerialPort port;

        /// <param name="timeout">Milliseconds to wait for each part of a reply.</param>
        public ModbusRtuTransport(string portName, int baudrate, Parity parity, int timeout)
        {
            port = new SerialPort(portName, baudrate, parity, 8, StopBits.One) { ReadTimeout = timeout, WriteTimeout = timeout };
        }

        public void Open()
        {
            port.Open();
        }

        public bool IsOpen()
        {
            return port.IsOpen;
        }

        public void Close()
        {
            port.Close();
        }

        public void Write(byte deviceAddress, byte[] pduFrame)
        {
            byte[] frame = new byte[pduFrame.Length + 3];
            frame[0] = deviceAddress;
            pduFrame.CopyTo(frame, 1);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);

            // Bytes left from an earlier reply that came too late would be read as this one's.
            port.DiscardInBuffer();
            port.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads the PDU length the caller expects, or the 2-byte exception PDU when the function
        /// code has bit 7 set. A timeout throws TimeoutException.
        /// </summary>
        public void Read(out byte deviceAddress, out byte[] pduFrame, int expectedResponsePDULength)
        {
            byte[] frame = new byte[expectedResponsePDULength + 3];
            ReadExactly(frame, 0, 2);
            if ((frame[1] & 0x80) != 0)
                Array.Resize(ref frame, 5);
            ReadExactly(frame, 2, frame.Length - 2);

            ushort crc = Crc16(frame, frame.Length - 2);
            if (frame[frame.Length - 2] != (byte)crc || frame[frame.Length - 1] != (byte)(crc >> 8))
                throw new IOException("Invalid CRC in response");

            deviceAddress = frame[0];
            pduFrame = new byte[frame.Length - 3];
            Array.Copy(frame, 1, pduFrame, 0, pduFrame.Length);
        }

        private void ReadExactly(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = port.Read(buffer, offset, count);
                offset += read;
                count -= read;
            }
        }

        /// <summary>
        /// CRC-16 with the Modbus polynomial 0xA001 (reflected 0x8005), starting from 0xFFFF.
        /// </summary>
        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
