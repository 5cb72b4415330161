/*
 * Sends Modbus PDUs over TCP behind a 7-byte MBAP header and reads replies back, matching each
 * reply to its request by transaction id. Open must be called before Write or Read. Each Write
 * raises the transaction id that the next Read waits for, so requests and reads must alternate one
 * by one. The send and receive timeouts set on the socket make a blocked read or write fail when
 * the gateway stays silent.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace FCU_Updater.Classes.ModbusTransport
{
    /// <summary>
    /// Modbus TCP through a gateway: an MBAP header (transaction id, protocol 0, length, unit id =
    /// device address), then the PDU.
    /// </summary>
    public class ModbusTcpTransport : IModbusTransport
    {
        readonly string host;
        readonly int port;
        readonly int timeout;
        TcpClient client;
        NetworkStream stream;
        /// <summary>
        /// Raised by one on every Write and wraps from 65535 to 0. Read accepts only a reply
        /// carrying the current value.
        /// </summary>
        ushort transactionId;

        /// <param name="timeout">Milliseconds to wait for a reply.</param>
        public ModbusTcpTransport(string host, int port, int timeout)
        {
            this.host = host;
            this.port = port;
            this.timeout = timeout;
        }

        public void Open()
        {
            client = new TcpClient { ReceiveTimeout = timeout, SendTimeout = timeout };
            client.Connect(host, port);
            stream = client.GetStream();
        }

        public bool IsOpen()
        {
            // Connected reflects the last socket operation, so it can stay true after the gateway
            // drops the link until a read or write fails.
            return client != null && client.Connected;
        }

        public void Close()
        {
            client?.Close();
            client = null;
        }

        public void Write(byte deviceAddress, byte[] pduFrame)
        {
            transactionId++;
            byte[] frame = new byte[7 + pduFrame.Length];
            frame[0] = (byte)(transactionId >> 8);
            frame[1] = (byte)transactionId;
            // Bytes 2–3, the protocol id, stay 0 from array creation. The length counts the unit
            // id plus the PDU, so a 5-byte PDU gives 6.
            frame[4] = (byte)((pduFrame.Length + 1) >> 8);
            frame[5] = (byte)(pduFrame.Length + 1);
            frame[6] = deviceAddress;
            pduFrame.CopyTo(frame, 7);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// The length comes from the MBAP header. A late reply to an earlier request is dropped.
        /// </summary>
        public void Read(out byte deviceAddress, out byte[] pduFrame, int expectedResponsePDULength)
        {
            byte[] header = new byte[7];
            // Whole frames are read even when they are discarded, so the stream stays aligned on
            // frame boundaries for the next header.
            do
            {
                ReadExactly(header);
                // Header length minus one for the unit id, which is already read with the header;
                // a length of 6 gives a 5-byte PDU.
                pduFrame = new byte[((header[4] << 8) | header[5]) - 1];
                ReadExactly(pduFrame);
            }
            while (((header[0] << 8) | header[1]) != transactionId);

            deviceAddress = header[6];
        }

        private void ReadExactly(byte[] buffer)
        {
            for (int offset = 0; offset < buffer.Length;)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                // Stream.Read returns 0 only when the peer has closed the connection; without this
                // check the loop would spin forever.
                if (read == 0)
                    throw new IOException("Connection closed by the gateway");
                offset += read;
            }
        }
    }
}
