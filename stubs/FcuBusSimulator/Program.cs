// Stand-in for the fan-coil controllers (FCU, FCU18) and the eldaLio bridge on a Modbus bus, which
// these machines lack. It serves them on Modbus TCP (a loopback port) and Modbus RTU (a serial
// line, such as one end of a socat pseudo-terminal pair).
//
//   mono FcuBusSimulator.exe [--tcp PORT] [--serial DEVICE] [--files FOLDER] [--bridge] ADDRESS:TYPE:VERSION[:BACNET_ID] ...
//
// e.g. --tcp 1502 --files /tmp/fcu-bus 2:FCU:2.3 3:FCU18:2.3.5:4194
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace FcuBusSimulator
{
    static class Program
    {
        static void Main(string[] args)
        {
            var bus = new SimulatedBus();
            string files = Path.Combine(Path.GetTempPath(), "fcu-bus");
            var servers = new List<Action>();

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--tcp":
                        int port = int.Parse(args[++i]);
                        servers.Add(() => Console.WriteLine("Modbus TCP on 127.0.0.1:" + bus.ServeTcp(port)));
                        break;
                    case "--serial":
                        string device = args[++i];
                        servers.Add(() => { bus.ServeRtu(device); Console.WriteLine("Modbus RTU on " + device); });
                        break;
                    case "--files":
                        files = args[++i];
                        break;
                    case "--bridge":
                        bus.AddBridge();
                        break;
                    default:
                        string[] parts = args[i].Split(':');
                        byte address = byte.Parse(parts[0]);
                        bus.AddController(address, parts[1], new Version(parts[2]),
                            parts.Length > 3 ? uint.Parse(parts[3]) : (uint?)null, Path.Combine(files, parts[0]));
                        break;
                }
            }

            servers.ForEach(start => start());
            Console.WriteLine("Files under " + files + "; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
