using EVMEMEX.Modbus;
using FcuBusSimulator;
using FCU_Updater.Classes;
using FCU_Updater.Classes.FcuManager;
using FCU_Updater.Classes.ModbusTransport;
using System;
using System.IO;
using Xunit;

// Tests run one at a time: many share the program's folder (its firmware catalogues and log), and
// Mono's Windows Forms can't start forms on several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FCU_Updater.Tests
{
    /// <summary>
    /// A simulated bus served on a loopback port, its devices' files in a folder of the test's.
    /// </summary>
    sealed class TestBus : IDisposable
    {
        public readonly SimulatedBus Bus = new SimulatedBus();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "fcu-bus-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;

        public TestBus()
        {
            Port = Bus.ServeTcp(0);
        }

        public SimulatedController Add(byte address, string type, string firmwareVersion, uint? bacnetId = null) =>
            Bus.AddController(address, type, new Version(firmwareVersion), bacnetId, Path.Combine(Folder, address.ToString()));

        public Modbus Modbus() => new Modbus(new ModbusTcpTransport("127.0.0.1", Port, 300));

        public FcuModbusManager Connect()
        {
            var manager = new FcuModbusManager(Modbus());
            manager.Connect();
            return manager;
        }

        public static FcuDevice Read(IFcuManager manager, byte address)
        {
            var device = new FcuDevice { MacAddress = address };
            manager.UpdateDeviceInformation(device, new FirmwareChecker());
            return device;
        }

        public static byte[] Bytes(int count)
        {
            var bytes = new byte[count];
            new Random(count).NextBytes(bytes);
            return bytes;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
