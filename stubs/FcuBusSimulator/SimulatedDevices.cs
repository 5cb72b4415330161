// Stand-in for the devices on the bus: fan-coil controllers (FCU, FCU18) and the eldaLio bridge,
// with the registers and function codes the program uses. Each controller keeps its files in a
// folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FcuBusSimulator
{
    /// <summary>
    /// A device answering function 3 (read holding registers) and 16 (write multiple registers).
    /// </summary>
    public class RegisterDevice
    {
        public ushort[] Registers { get; } = new ushort[128];

        public virtual byte[] Handle(byte[] pdu)
        {
            if (pdu[0] != 3 && pdu[0] != 16)
                return new byte[] { (byte)(pdu[0] | 0x80), 1 };
            int start = Word(pdu, 1), count = Word(pdu, 3);
            // Here a count below 1 gets exception 2 and no upper limit on the count is checked.
            // The Modbus standard answers a quantity outside 1 to 125 registers for function 3, or
            // 1 to 123 for function 16, with exception 3. For function 16 the standard also checks
            // the byte count at pdu[5], which this stub ignores.
            if (count < 1 || start + count > Registers.Length)
                return new byte[] { (byte)(pdu[0] | 0x80), 2 };

            if (pdu[0] == 16)
            {
                for (int i = 0; i < count; i++)
                    WriteRegister(start + i, (ushort)Word(pdu, 6 + 2 * i));
                return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
            }

            byte[] reply = new byte[2 + 2 * count];
            reply[0] = 3;
            reply[1] = (byte)(2 * count);
            for (int i = 0; i < count; i++)
            {
                ushort value = ReadRegister(start + i);
                reply[2 + 2 * i] = (byte)(value >> 8);
                reply[3 + 2 * i] = (byte)value;
            }
            return reply;
        }

        protected virtual ushort ReadRegister(int register) => Registers[register];

        protected virtual void WriteRegister(int register, ushort value) => Registers[register] = value;

        protected static int Word(byte[] bytes, int index) => bytes[index] << 8 | bytes[index + 1];
    }

    /// <summary>
    /// The eldaLio bridge (type 127): registers 1 to 8 hold 8 random bytes encrypted with AES-128
    /// (CBC, PKCS7, the handshake's key and IV); it passes requests on once they come back in
    /// registers 9 to 12.
    /// </summary>
    public class SimulatedBridge : RegisterDevice
    {
        readonly byte[] secret = new byte[8];

        public bool Unlocked { get; private set; }

        public SimulatedBridge()
        {
            Registers[0] = 127;
            new Random().NextBytes(secret);
            using (var aes = new AesManaged { Key = new byte[16], IV = new byte[16] })
            {
                byte[] coded = aes.CreateEncryptor().TransformFinalBlock(secret, 0, secret.Length);
                for (int i = 0; i < 8; i++)
                    Registers[1 + i] = (ushort)Word(coded, 2 * i);
            }
        }

        protected override void WriteRegister(int register, ushort value)
        {
            base.WriteRegister(register, value);
            Unlocked = true;
            for (int i = 0; i < 4; i++)
                Unlocked &= Registers[9 + i] == Word(secret, 2 * i);
            if (Unlocked)
                Console.WriteLine("bridge: unlocked");
        }
    }

    /// <summary>
    /// A fan-coil controller. Register 0 holds the type in its low byte (110, or 238 in the
    /// bootloader) and the firmware version's two digits in its high byte, and takes the special
    /// commands; 14-15 hold the BACnet instance, 28 tells an FCU18, 29 its third version part, 99 the
    /// Sedona VM status.
    /// </summary>
    public class SimulatedController : RegisterDevice
    {
        public const string FIRMWARE_FILE = "firmware.bin";
        const byte FS_OK = 0, FS_NO_FILE = 1, FS_FILE_NOT_OPENED = 6;
        const byte LFS_NOENT = unchecked((byte)-2), LFS_BADF = unchecked((byte)-9);
        const ushort BOOTLOADER_COMMAND = 0x04FF;

        static readonly Dictionary<int, string> CommandNames = new Dictionary<int, string>
        {
            { 0x01FF, "reset" }, { 0x02FF, "reload settings" }, { 0x03FF, "default settings" }, { 0x04FF, "bootloader" },
            { 0x05FF, "save application" }, { 0x06FF, "copy NV to default" }, { 0x07FF, "copy default to NV" },
            { 0x08FF, "copy NV to user" }, { 0x09FF, "copy user to NV" }, { 0x0AFF, "set all NV in auto" },
        };

        readonly byte address;
        readonly bool fcu18;
        readonly string folder;
        string openFile;
        readonly Dictionary<uint, string> openFiles = new Dictionary<uint, string>();
        uint lastHandle = 0x47F4;

        public bool InBootloader { get; private set; }
        public List<ushort> Commands { get; } = new List<ushort>();

        public SimulatedController(byte address, bool fcu18, Version firmwareVersion, uint? bacnetId, string folder)
        {
            this.address = address;
            this.fcu18 = fcu18;
            this.folder = folder;
            Directory.CreateDirectory(folder);

            Registers[0] = (ushort)((firmwareVersion.Major * 10 + firmwareVersion.Minor) << 8 | 110);
            if (fcu18)
            {
                Registers[28] = 64536;
                Registers[29] = (ushort)Math.Max(firmwareVersion.Build, 0);
            }
            uint instance = bacnetId ?? uint.MaxValue;
            Registers[14] = (ushort)instance;
            Registers[15] = (ushort)(instance >> 16);
            Registers[99] = 1;
        }

        /// <summary>
        /// Where a file of the device lies on disk: an FCU's by its name, an FCU18's by its path.
        /// </summary>
        public string FilePath(string name) => Path.Combine(folder, name.TrimStart('/'));

        protected override ushort ReadRegister(int register) =>
            register == 0 && InBootloader ? (ushort)(Registers[0] | 0x80) : Registers[register];

        protected override void WriteRegister(int register, ushort value)
        {
            if (register != 0)
            {
                base.WriteRegister(register, value);
                return;
            }
            Commands.Add(value);
            Console.WriteLine("device {0}: command 0x{1:X4} ({2})", address, value,
                CommandNames.TryGetValue(value, out string name) ? name : "unknown");
            if (value == BOOTLOADER_COMMAND)
                SetBootloader(true);
        }

        public override byte[] Handle(byte[] pdu)
        {
            byte functionCode = pdu[0];
            byte[] data = new byte[pdu.Length - 1];
            Array.Copy(pdu, 1, data, 0, data.Length);

            if (functionCode == 3 || functionCode == 16)
                return base.Handle(pdu);
            if (functionCode == 0x5A)
            {
                SetBootloader(true);
                return Reply(functionCode, 5);
            }
            if (InBootloader)
                return HandleBootloader(functionCode, data);
            return fcu18 ? HandleFcu18File(functionCode, data) : HandleFcuFile(functionCode, data);
        }

        private byte[] HandleBootloader(byte functionCode, byte[] data)
        {
            switch (functionCode)
            {
                case 0x64:
                    SetBootloader(false);
                    return Reply(functionCode, 5);
                case 0x68:
                    // Offset big-endian, two zero bytes, the length, then the bytes.
                    uint offset = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
                    if (offset == 0)
                        File.WriteAllBytes(FilePath(FIRMWARE_FILE), new byte[0]);
                    WriteAt(FilePath(FIRMWARE_FILE), offset, data, 7, data[6]);
                    return Reply(functionCode, 5);
                default:
                    return new byte[] { (byte)(functionCode | 0x80), 1 };
            }
        }

        /// <summary>
        /// The FCU's one open file in firmware; replies carry an EVMEMEX status byte, but for the
        /// size.
        /// </summary>
        private byte[] HandleFcuFile(byte functionCode, byte[] data)
        {
            switch (functionCode)
            {
                case 0x66:
                    string name = Text(data, 1);
                    if (data[0] == 'r' && !File.Exists(FilePath(name)))
                        return Reply(functionCode, 2, FS_NO_FILE);
                    if (data[0] == 'w')
                        File.WriteAllBytes(FilePath(name), new byte[0]);
                    openFile = name;
                    return Reply(functionCode, 2, FS_OK);
                case 0x67:
                    if (openFile == null)
                        return Reply(functionCode, 3 + data[4], FS_FILE_NOT_OPENED);
                    byte[] part = ReadAt(FilePath(openFile), LittleEndian(data, 0), data[4]);
                    return Reply(functionCode, 3 + data[4], Concat(new byte[] { FS_OK, (byte)part.Length }, part));
                case 0x68:
                    if (openFile == null)
                        return Reply(functionCode, 3, FS_FILE_NOT_OPENED);
                    WriteAt(FilePath(openFile), LittleEndian(data, 0), data, 5, data[4]);
                    return Reply(functionCode, 3, FS_OK);
                case 0x69:
                    openFile = null;
                    return Reply(functionCode, 2, FS_OK);
                case 0x6E:
                    string path = FilePath(Text(data, 0));
                    return Reply(functionCode, 5, BitConverter.GetBytes(File.Exists(path) ? (int)new FileInfo(path).Length : 0));
                default:
                    return new byte[] { (byte)(functionCode | 0x80), 1 };
            }
        }

        /// <summary>
        /// The FCU18's file system: files by path, opened with flags and used through handles;
        /// replies carry a signed status, negative on error.
        /// </summary>
        private byte[] HandleFcu18File(byte functionCode, byte[] data)
        {
            string file;
            switch (functionCode)
            {
                case 0x66:
                    int flags = data[0] | data[1] << 8;
                    file = FilePath(Text(data, 2));
                    bool exists = File.Exists(file);
                    if (!exists && (flags & 0x200) == 0)
                        return Reply(functionCode, 6, LFS_NOENT);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    if (!exists || (flags & 0x400) != 0)
                        File.WriteAllBytes(file, new byte[0]);
                    openFiles[++lastHandle] = file;
                    return Reply(functionCode, 6, Concat(new byte[] { 0 }, BitConverter.GetBytes(lastHandle)));
                case 0x67:
                    if (!openFiles.TryGetValue(LittleEndian(data, 5), out file))
                        return Reply(functionCode, 7 + data[4], LFS_BADF);
                    byte[] part = ReadAt(file, LittleEndian(data, 0), data[4]);
                    return Reply(functionCode, 7 + data[4], Concat(new byte[] { 0, (byte)part.Length, data[0], data[1], data[2], data[3] }, part));
                case 0x68:
                    if (!openFiles.TryGetValue(LittleEndian(data, 5), out file))
                        return Reply(functionCode, 7, LFS_BADF);
                    WriteAt(file, LittleEndian(data, 0), data, 9, data[4]);
                    return Reply(functionCode, 7, 0, data[4], data[0], data[1], data[2], data[3]);
                case 0x69:
                    if (!openFiles.Remove(LittleEndian(data, 0)))
                        return Reply(functionCode, 6, LFS_BADF);
                    return Reply(functionCode, 6, 0, data[0], data[1], data[2], data[3]);
                case 0x6E:
                    file = FilePath(Text(data, 0));
                    if (!File.Exists(file))
                        return Reply(functionCode, 6, LFS_NOENT);
                    return Reply(functionCode, 6, Concat(new byte[] { 0 }, BitConverter.GetBytes((uint)new FileInfo(file).Length)));
                default:
                    return new byte[] { (byte)(functionCode | 0x80), 1 };
            }
        }

        private void SetBootloader(bool inBootloader)
        {
            if (InBootloader != inBootloader)
                Console.WriteLine("device {0}: {1} the bootloader", address, inBootloader ? "entered" : "left");
            InBootloader = inBootloader;
        }

        /// <summary>
        /// A reply PDU of exactly the length the program checks: the function code, the data, then
        /// zeros.
        /// </summary>
        static byte[] Reply(byte functionCode, int length, params byte[] data)
        {
            byte[] reply = new byte[length];
            reply[0] = functionCode;
            Array.Copy(data, 0, reply, 1, Math.Min(data.Length, length - 1));
            return reply;
        }

        static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] all = new byte[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }

        static uint LittleEndian(byte[] data, int index) => BitConverter.ToUInt32(data, index);

        static string Text(byte[] data, int index)
        {
            int end = Array.IndexOf(data, (byte)0, index);
            return Encoding.ASCII.GetString(data, index, (end < 0 ? data.Length : end) - index);
        }

        static byte[] ReadAt(string file, uint position, int count)
        {
            using (var stream = File.OpenRead(file))
            {
                stream.Position = Math.Min(position, stream.Length);
                byte[] bytes = new byte[Math.Min(count, stream.Length - stream.Position)];
                stream.Read(bytes, 0, bytes.Length);
                return bytes;
            }
        }

        static void WriteAt(string file, uint position, byte[] source, int index, int count)
        {
            using (var stream = new FileStream(file, FileMode.OpenOrCreate))
            {
                stream.Position = position;
                stream.Write(source, index, count);
            }
        }
    }
}
