// Stand-in for a Modbus bus of fan-coil controllers: it routes each request to the simulated device
// at its address and serves the bus on Modbus TCP and on Modbus RTU.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FcuBusSimulator
{
    public class SimulatedBus
    {
        public const byte BRIDGE_ADDRESS = 1;

        public Dictionary<byte, RegisterDevice> Devices { get; } = new Dictionary<byte, RegisterDevice>();

        public SimulatedController AddController(byte address, string type, Version firmwareVersion, uint? bacnetId, string folder)
        {
            var controller = new SimulatedController(address, type == "FCU18", firmwareVersion, bacnetId, folder);
            Devices[address] = controller;
            return controller;
        }

        public SimulatedBridge AddBridge()
        {
            var bridge = new SimulatedBridge();
            Devices[BRIDGE_ADDRESS] = bridge;
            return bridge;
        }

        /// <summary>
        /// The reply PDU, or null where nobody answers: an absent address, or any address but the
        /// bridge's while a bridge is still locked.
        /// </summary>
        public byte[] Handle(byte address, byte[] pdu)
        {
            lock (this)
            {
                if (Devices.TryGetValue(BRIDGE_ADDRESS, out RegisterDevice bridge) && bridge is SimulatedBridge locked
                    && !locked.Unlocked && address != BRIDGE_ADDRESS)
                    return null;
                return Devices.TryGetValue(address, out RegisterDevice device) ? device.Handle(pdu) : null;
            }
        }

        /// <summary>
        /// Serves Modbus TCP on a loopback port (0 takes a free one) and returns the port.
        /// </summary>
        public int ServeTcp(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Background(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Background(() => ServeTcpClient(client));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void ServeTcpClient(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[7];
                while (ReadExactly(stream, header))
                {
                    byte[] pdu = new byte[((header[4] << 8) | header[5]) - 1];
                    if (!ReadExactly(stream, pdu))
                        return;
                    byte[] reply = Handle(header[6], pdu);
                    if (reply == null)
                        continue;
                    byte[] frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    reply.CopyTo(frame, 7);
                    stream.Write(frame, 0, frame.Length);
                }
            }
        }

        private static bool ReadExactly(NetworkStream stream, byte[] buffer)
        {
            for (int offset = 0, read; offset < buffer.Length; offset += read)
                if ((read = stream.Read(buffer, offset, buffer.Length - offset)) == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// Serves Modbus RTU on a serial line: a frame ends with a pause of 20 ms, and one whose
        /// CRC doesn't match is dropped, as a device on the line would.
        /// </summary>
        public void ServeRtu(string portName)
        {
            var port = new SerialPort(portName, 19200) { ReadTimeout = 20 };
            port.Open();
            Background(() =>
            {
                var frame = new List<byte>();
                while (true)
                {
                    try
                    {
                        int next = port.ReadByte();
                        if (next < 0)
                            return;
                        frame.Add((byte)next);
                        continue;
                    }
                    catch (TimeoutException) { }
                    byte[] request = frame.ToArray();
                    frame.Clear();
                    if (request.Length < 4 || Crc16(request, request.Length - 2) != (request[request.Length - 2] | request[request.Length - 1] << 8))
                        continue;
                    byte[] pdu = new byte[request.Length - 3];
                    Array.Copy(request, 1, pdu, 0, pdu.Length);
                    byte[] reply = Handle(request[0], pdu);
                    if (reply == null)
                        continue;
                    byte[] answer = new byte[reply.Length + 3];
                    answer[0] = request[0];
                    reply.CopyTo(answer, 1);
                    ushort crc = Crc16(answer, answer.Length - 2);
                    answer[answer.Length - 2] = (byte)crc;
                    answer[answer.Length - 1] = (byte)(crc >> 8);
                    port.Write(answer, 0, answer.Length);
                }
            });
        }

        /// <summary>
        /// Modbus CRC-16: polynomial 0xA001 (reflected), starting from 0xFFFF.
        /// </summary>
        static ushort Crc16(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc >> 1) ^ ((crc & 1) * 0xA001);
            }
            return (ushort)crc;
        }

        /// <summary>
        /// Runs work on a thread of its own; a connection or line that closes ends it.
        /// </summary>
        static void Background(ThreadStart work)
        {
            new Thread(() =>
            {
                try { work(); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }
    }
}
