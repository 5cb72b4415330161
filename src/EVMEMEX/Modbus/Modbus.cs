/*
 * Sends Modbus requests over an IModbusTransport to devices that may share one line: the standard
 * FC3 and FC16 register read and write, plus device-specific function codes for bootloader control
 * and two styles of file transfer. The FCU-style calls put their arguments into a byte payload and
 * call BuildAndSend, which wraps it in a PDU and retries. Each attempt goes through SendRequest,
 * which ignores frames from other addresses, and then checks the function code and the data
 * length. Most callers then check a status byte at the start of the returned data. Errors reach
 * the caller as a plain Exception naming the function, except in SendToBootloader and
 * ResetFromBootloader, which swallow them.
 */
using FCU_Updater.Classes.Files;
using FCU_Updater.Classes.ModbusFrame;
using FCU_Updater.Classes.ModbusTransport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMEMEX.Modbus
{
    public class Modbus
    {
        private readonly IModbusTransport transport;
        /// <summary>
        /// Number of extra attempts BuildAndSend makes after the first one: with the default of 2,
        /// a request is tried up to 3 times. FC3 and FC16 call SendRequest directly and are never
        /// retried.
        /// </summary>
        private readonly int retries;

        /// <summary>
        /// Index into the response data that BuildAndSend returns, after ModbusPDU.Analyze has
        /// split off the function code, so the status is the first byte after the code.
        /// </summary>
        private const int EVMEMEX_RESPONSE_STATUS_POSITION = 0;

        public Modbus(IModbusTransport transport, int retries = 2)
        {
            this.transport = transport;
            this.retries = retries;
        }

        /// <summary>
        /// Opens the transport only when it reports closed, so a second call does not reopen it;
        /// the result is always true.
        /// </summary>
        public bool Open()
        {
            if (!transport.IsOpen())
                transport.Open();
            return true;
        }

        public void Close()
        {
            transport.Close();
        }

        #region FCU Original Functions

        /// <summary>
        /// Builds and parses the frame through ModbusFunctionPDU, not BuildAndSend, so there is no
        /// retry, no CheckForErrors and no length check here beyond what AnalyzeResponse_Fc3 does.
        /// </summary>
        public void ReadHoldingRegisters(byte deviceAddress, ushort registerAddress, ushort registerCount, out ushort[] registerValues)
        {
            registerValues = null;
            // Function code, byte count, then two bytes per register: reading 10 registers expects
            // 2 + 20 = 22 bytes.
            int expectedResponsePDULength = 2 + (2 * registerCount);
            try
            {
                byte[] reqFrame;

                ModbusFunctionPDU.BuildRequest_Fc3(registerAddress, registerCount, out reqFrame);

                byte[] responseFrame;
                SendRequest(deviceAddress, reqFrame, out responseFrame, expectedResponsePDULength);

                ModbusFunctionPDU.AnalyzeResponse_Fc3(responseFrame, out registerValues);
            }
            catch (Exception ex)
            {
                // Any failure, from the transport or from parsing, arrives as a new Exception that
                // carries only the inner message text.
                throw new Exception("Modbus FC3 function error. Cached: " + ex.Message);
            }
        }

        public void WriteMultipleRegisters(byte deviceAddress, ushort registerAddress, ushort registerCount, ushort[] registerValues)
        {
            // Function code plus the echoed start address and quantity, two bytes each.
            int expectedResponsePDULength = 5;

            try
            {
                byte[] reqFrame;

                // The request is built from registerValues alone; the echo is parsed below, but
                // its values are discarded and only a parse exception matters.
                ModbusFunctionPDU.BuildRequest_Fc16(registerAddress, registerValues, out reqFrame);

                byte[] responseFrame;
                SendRequest(deviceAddress, reqFrame, out responseFrame, expectedResponsePDULength);

                ushort startReg;
                ushort reg; 
                ModbusFunctionPDU.AnalyzeResponse_Fc16(responseFrame, out startReg, out reg);
            }
            catch (Exception ex)
            {
                throw new Exception("Modbus FC16 function error. Caught: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends function code BOOTLOADER with no payload. Every failure, including no reply, is
        /// swallowed, so the caller gets no signal whether the device answered.
        /// </summary>
        public void SendToBootloader(byte deviceAddress)
        {
            int expectedResponsePDULength = 5;
            try
            {
                BuildAndSend(deviceAddress, FunctionCode_FCU.BOOTLOADER, new byte[] { }, out byte[] responseFrame, expectedResponsePDULength);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Several names share a value (0x64 appears twice, and 0x66 through 0x69 and 0x6E also
        /// have FCU18 names), so Enum.IsDefined accepts each such byte. Formatting a shared value
        /// may print any of its aliased names, so the FCU18 error messages can show a different
        /// name than the one written in the code.
        /// </summary>
        public enum FunctionCode_FCU: byte
        {
            BOOTLOADER = 0x5A,
            BOOTLOADER_V2 = 0x64,
            SEND_FILE_SMALLER_THAN_64K = 0x5B,
            OPEN_FILE = 0x66,
            READ_FILE = 0x67,
            /// <summary>
            /// Alias of WYSYLANIE_PLIKU, so both names send 0x68.
            /// </summary>
            WYSYLANIE_KODU_PROGRAMU_WIEKSZEGO_NIZ_64K = WYSYLANIE_PLIKU,
            WYSYLANIE_PLIKU = 0x68,
            CLOSE_FILE = 0x69,
            FILE_SIZE = 0x6E,
            FCU18_MAKE_DIRECTORY = 0x64,
            FCU18_REMOVE_FILE = 0x65,
            FCU18_OPEN_FILE = 0x66,
            FCU18_READ_FILE = 0x67,
            FCU18_WRITE_FILE = 0x68,
            FCU18_CLOSE_FILE = 0x69,
            FCU18_FILE_SIZE = 0x6E,
        }

        /// <summary>
        /// Same as SendToBootloader, but with the BOOTLOADER_V2 code (0x64); failures are swallowed
        /// here as well.
        /// </summary>
        public void ResetFromBootloader(byte deviceAddress)
        {
            int expectedResponsePDULength = 5;
            try
            {
                BuildAndSend(deviceAddress, FunctionCode_FCU.BOOTLOADER_V2, new byte[] { }, out byte[] responseFrame, expectedResponsePDULength);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sends code 0x5B (91 decimal). The payload is big-endian: start, register count, a byte
        /// count, then each value high byte first. For example, start 0x0102, count 2 and values
        /// {1, -1} give 01 02 00 02 04 00 01 FF FF.
        /// </summary>
        public void SendFc91(byte deviceAddress, ushort start, ushort registersCount, Int16[] values)
        {
            // Function code plus 7 data bytes, with the status byte first.
            int expectedResponsePDULength = 8;
            try
            {
                List<byte> dataBytes = new List<byte>();
                dataBytes.Add((byte)(start >> 8));
                dataBytes.Add((byte)start);
                dataBytes.Add((byte)(registersCount >> 8));
                dataBytes.Add((byte)registersCount);
                // The byte count comes from registersCount, not from values.Length, and is cut to
                // a byte: a count of 128 gives 256, which is sent as 0.
                dataBytes.Add((byte)(registersCount * 2));

                for (int i = 0; i < values.Length; i++)
                {
                    dataBytes.Add((byte)(values[i] >> 8));
                    dataBytes.Add((byte)values[i]);
                }

                BuildAndSend(deviceAddress, FunctionCode_FCU.SEND_FILE_SMALLER_THAN_64K, dataBytes.ToArray(), out byte[] responseFrame, expectedResponsePDULength);

                CheckEVMEMEXResponseOk(responseFrame[EVMEMEX_RESPONSE_STATUS_POSITION]);
            }
            catch (Exception ex)
            {
                throw new Exception("Modbus FC91 function error. Caught: " + ex.Message);
            }
        }

        /// <summary>
        /// The payload is the mode as one byte, the ASCII filename and a zero terminator.
        /// Convert.ToByte throws for a char above 255, and ASCII encoding replaces non-ASCII
        /// characters with '?'.
        /// </summary>
        public void SendOpenFile(byte deviceAddress, char mode, string filename)
        {
            // Function code plus the single status byte.
            int expectedResponsePDULength = 2;
            try
            {
                byte[] filenameBytes = Encoding.ASCII.GetBytes(filename);
                List<byte> data = new List<byte>();
                data.Add(Convert.ToByte(mode));
                data.AddRange(filenameBytes);
                data.Add(0x00);

                BuildAndSend(deviceAddress, FunctionCode_FCU.OPEN_FILE, data.ToArray(), out byte[] responseFrame, expectedResponsePDULength);

                CheckEVMEMEXResponseOk(responseFrame[EVMEMEX_RESPONSE_STATUS_POSITION]);
            }
            catch (Exception ex)
            {
                throw new Exception("Modbus FC102 function error. Caught: " + ex.Message);
            }
        }

        /// <summary>
        /// The start offset here is little-endian, unlike the big-endian start in SendFc91 and the
        /// bootloader file write.
        /// </summary>
        public void SendReadFile(byte deviceAddress, uint start, byte bytesToRead, out byte[] fileBytes)
        {
            // Function code, status, count, then the requested bytes. Because the data length must
            // match exactly, a reply carrying fewer bytes fails the length check and is retried.
            int expectedResponsePDULength = 3 + bytesToRead;
            try
            {
                List<byte> data = new List<byte>();
                data.Add((byte)start);
                data.Add((byte)(start >> 8));
                data.Add((byte)(start >> 16));
                data.Add((byte)(start >> 24));
                data.Add(bytesToRead);

                BuildAndSend(deviceAddress, FunctionCode_FCU.READ_FILE, data.ToArray(), out byte[] responseFrame, expectedResponsePDULength);

                CheckEVMEMEXResponseOk(responseFrame[EVMEMEX_RESPONSE_STATUS_POSITION]);

                // Data layout after the function code: [0] status, [1] count, [2..] file bytes.
                int responseDataPosition = 2;
                int responseCountOctetsPosition = 1;

                // Copies as many bytes as the device reports. A count larger than the bytes
                // present makes Array.Copy throw, and that is rethrown as an FC103 error.
                byte dataOctets = responseFrame[responseCountOctetsPosition];
                fileBytes = new byte[dataOctets];
                Array.Copy(responseFrame, responseDataPosition, fileBytes, 0, dataOctets);
            }
            catch (Exception ex)
            {
                throw new Exception("Modbus FC103 function error. Caught: " + ex.Message);
            }
        }

        /// <summary>
        /// The payload is a big-endian start, two zero bytes, the length as one byte, then the
        /// data. No status byte is checked: success means only that the reply has the right
        /// function code and 4 data bytes.
        /// </summary>
        public void SendFilePart_DeviceInBootloader(byte deviceAddress, uint start, byte[] values)
        {           
            int expectedResponsePDULength = 5;
            try
            {
                List<byte> dataBytes = new List<byte>();
                dataBytes.Add((byte)(start >> 24));
                dataBytes.Add((byte)(start >> 16));
                dataBytes.Add((byte)(start >> 8));
                dataBytes.Add((byte)start);
                dataBytes.Add(0);
                dataBytes.Add(0);
                // The length is cut to a byte, so values must be at most 255 bytes for the count
                // to match the data.
                dataBytes.Add((byte)values.Length);
                for (int i = 0; i < values.Length; i++)
                {
                    dataBytes.Add(values[i]);
                }

                BuildAndSend(deviceAddress, FunctionCode_FCU.WYSYLANIE_KODU_PROGRAMU_WIEKSZEGO_NIZ_64K, dataBytes.ToArray(), out byte[] responseFrame, expectedResponsePDULength);
            }
            catch (Exception ex)
            {
                throw new Exception("Modbus FC104 (bootlader) function error. Caught: " + ex.Message);
            }
        }

        /// <summary>
        /// The start is little-endian, and the count byte is taken from bytesCount as given, not
        /// from bytesToWrite.Length.
        /// </summary>
        public void SendFilePart_DeviceInFirmware(byte deviceAddress, uint start, byte bytesCount, byte[] bytesToWrite)
        {
            // Function code plus the status byte and one more byte.
            int expectedResponsePDULength = 3;
            try
            {
                List<byte> dataBytes = new List<byte>();
                dataBytes.Add((byte)start);
                dataBytes.Add((byte)(start >> 8));
                dataBytes.Add((byte)(start >> 16));
                dataBytes.Add((byte)(start >> 24));
                dataBytes.Add(bytesCount);
                dataBytes.AddRange(bytesToWrite);

                BuildAndSend(deviceAddress, FunctionCode_FCU.WYSYLANIE_KODU_PROGRAMU_WIEKSZEGO_NIZ_64K, dataBytes.ToArray(), out byte[] responseFrame, expectedResponsePDULength);

                CheckEVMEMEXResponseOk(responseFrame[EVMEMEX_RESPONSE_STATUS_POSITION]);
            }
            catch (Exception ex)
            {
                throw new Exception("Modbus FC104 (firmware) function error. Caught: " + ex.Message);
            }
        }

        /// <summary>
        /// Empty payload; the reply is the function code plus the status byte.
        /// </summary>
        public void SendCloseFile(byte deviceAddress)
        {
            int expectedResponsePDULength = 2;
            try
            {
                BuildAndSend(deviceAddress, FunctionCode_FCU.CLOSE_FILE, new byte[] { }, out byte[] responseFrame, expectedResponsePDULength);

                CheckEVMEMEXResponseOk(responseFrame[EVMEMEX_RESPONSE_STATUS_POSITION]);
            }
            catch (Exception ex)
            {
                throw new Exception("Modbus FC105 function error. Caught: " + ex.Message);
            }
        }

        /// <summary>
        /// Reuses code 0x6E with an ASCII, zero-terminated name. All 4 data bytes are the size,
        /// with no status byte.
        /// </summary>
        public int ReadFileSize(byte deviceAddress, string filename)
        {
            int expectedResponsePDULength = 5;
            try
            {
                List<byte> data = new List<byte>();
                data.AddRange(Encoding.ASCII.GetBytes(filename));
                data.Add(0x00);

                BuildAndSend(deviceAddress, FunctionCode_FCU.FILE_SIZE, data.ToArray(), out byte[] responseFrame, expectedResponsePDULength);
                
                // BitConverter reads in host byte order, which is little-endian on common .NET
                // platforms.
                return BitConverter.ToInt32(responseFrame, 0);
            }
            catch (Exception ex)
            {
                throw new Exception("Modbus FC110 function error. Caught: " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Same code 0x6E as ReadFileSize, but this reply has 5 data bytes: a signed status at [0]
        /// and a UInt32 size at [1..4].
        /// </summary>
        public uint FCU18FileSize(byte deviceAddress, string path)
        {
            // exp: [ServerAddress][FC][PathData][PathData00][CRCL][CRCH]
            try
            {
                byte[] PDUData = Encoding.ASCII.GetBytes(path + '\0');
                BuildAndSend(deviceAddress, FunctionCode_FCU.FILE_SIZE, PDUData, out byte[] responseBytes, 6);
                CheckFCU18FileOperationResponseStatus(responseBytes);

                return BitConverter.ToUInt32(responseBytes, 1);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Modbus {0} function error. Caught: {1}", FunctionCode_FCU.FILE_SIZE, ex.Message));
            }
        }

        /// <summary>
        /// The payload is two flag bytes in host byte order, the ASCII path and a terminator. The
        /// reply holds a status byte and a 4-byte handle, which is returned as FCU18FileHandler.
        /// </summary>
        public FCU18FileHandler FCU18OpenFile(byte deviceAddress, FCU18FileOpenFlag flags, string path)
        {
            // => [ServerAddress][FC][OvFlag 2B][path][00][CRCL][CRCH]
            try
            {
                byte[] PDUPathData = Encoding.ASCII.GetBytes(path);
                // Sized from path.Length, which equals the ASCII byte count. The last byte is
                // never written, so it stays 0 and ends the path.
                byte[] PDUData = new byte[2 + path.Length + 1];
                BitConverter.GetBytes((ushort)flags).CopyTo(PDUData, 0);
                PDUPathData.CopyTo(PDUData, 2);
                BuildAndSend(deviceAddress, FunctionCode_FCU.OPEN_FILE, PDUData, out byte[] responseBytes, 6);
                CheckFCU18FileOperationResponseStatus(responseBytes);

                return BitConverter.ToUInt32(responseBytes, 1);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Modbus {0} function error. Caught: {1}", FunctionCode_FCU.OPEN_FILE, ex.Message));
            }
        }

        /// <summary>
        /// Sends only the 4-byte handle. Only the reply's status byte is checked; its other 4 bytes
        /// are ignored.
        /// </summary>
        public void FCU18CloseFile(byte deviceAddress, FCU18FileHandler fileHandler)
        {
            /* [ServerAddress][FC][FileHandler][CRCL][CRCH]
                    [011E]      [69]  [F4470000]    [1DDA]
             */
            try
            {
                byte[] PDUData = new byte[4];
                BitConverter.GetBytes((UInt32)fileHandler).CopyTo(PDUData, 0);
                BuildAndSend(deviceAddress, FunctionCode_FCU.CLOSE_FILE, PDUData, out byte[] responseBytes, 6);
                CheckFCU18FileOperationResponseStatus(responseBytes);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Modbus {0} function error. Caught: {1}", FunctionCode_FCU.CLOSE_FILE, ex.Message));
            }
        }

        public byte[] FCU18ReadFile(byte deviceAddress, uint position, byte bytesToRead, FCU18FileHandler fileHandler)
        {
            try
            {
                /* [ServerAddress][FC][Data][FileHandler][CRCL][CRCH]
                      [011E]      [67] [2000 0000 20]   [4400 0000] [58E9]
                */
                byte[] PDUData = new byte[9];
                // Position in host order, then the count at [4], then the handle at [5..8].
                BitConverter.GetBytes(position).CopyTo(PDUData, 0);
                PDUData[4] = bytesToRead;
                BitConverter.GetBytes((UInt32)fileHandler).CopyTo(PDUData, 5);
               
                // 7 + n bytes means 6 + n data bytes: status [0], length [1], four bytes that are
                // skipped, then the data from [6]. For n = 32 that is 39 bytes, with the data
                // copied from index 6.
                BuildAndSend(deviceAddress, FunctionCode_FCU.READ_FILE, PDUData, out byte[] responseBytes, 7 + bytesToRead);
                CheckFCU18FileOperationResponseStatus(responseBytes);

                byte dataLength = responseBytes[1];
                byte[] retFileBytes = new byte[dataLength];

                Array.Copy(responseBytes, 6, retFileBytes, 0, dataLength);

                return retFileBytes;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Modbus {0} function error. Caught: {1}", FunctionCode_FCU.OPEN_FILE, ex.Message));
            }
        }

        public void FCU18WriteFile(byte deviceAddress, uint position, byte[] bytesToWrite, FCU18FileHandler fileHandler)
        {
            try
            {
                /* [ServerAddress][FC][Data][FileHandler][Data][CRCL][CRCH]
                      [011E]      [68] [2000 00 20]     [4400 0000] [........] [ ][ ]
                */
                byte dataLength = (byte)bytesToWrite.Length;
                // bytesToWrite must hold at most 255 bytes. A longer array makes the length byte
                // wrap, so PDUData is too small and CopyTo throws.
                byte[] PDUData = new byte[9 + dataLength];
                BitConverter.GetBytes(position).CopyTo(PDUData, 0);
                PDUData[4] = dataLength;
                BitConverter.GetBytes((UInt32)fileHandler).CopyTo(PDUData, 5);
                bytesToWrite.CopyTo(PDUData, 9);
                
                // Function code plus 6 data bytes; only the status byte is checked.
                BuildAndSend(deviceAddress, FunctionCode_FCU.WYSYLANIE_KODU_PROGRAMU_WIEKSZEGO_NIZ_64K, PDUData, out byte[] responseBytes, 7);
                CheckFCU18FileOperationResponseStatus(responseBytes);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Modbus {0} function error. Caught: {1}", FunctionCode_FCU.OPEN_FILE, ex.Message));
            }
        }

        #region Private

        /// <summary>
        /// Reads the status as signed: zero and positive values pass, while negative values are
        /// reported as FCU18FileOperationErrors. For example, 0x05 passes, but 0xFE reads as -2 and
        /// throws.
        /// </summary>
        private void CheckFCU18FileOperationResponseStatus(byte[] response)
        {
            if ((sbyte)response[0] < 0)
            {
                throw new Exception(string.Format("Response status code: {0}", (FCU18FileOperationErrors)(sbyte)response[0]));
            }
        }


        private void BuildAndSend(byte deviceAddress, FunctionCode_FCU functionCode, byte[] data, out byte[] responseData, int expectedResponseLength)
        {
            // Built once and resent unchanged on every attempt.
            ModbusPDU.Build((byte)functionCode, data, out byte[] pduFrame);

            Exception ex = null;
            int sendAttempts = 0;

            do
            {
                try
                {
                    // Every exception in this block counts as a failed attempt: a transport error,
                    // a mismatched code, a device error reply or a wrong length. Device-reported
                    // errors are therefore retried too, and the last exception is rethrown after
                    // retries + 1 failures.
                    SendRequest(deviceAddress, pduFrame, out byte[] response, expectedResponseLength);

                    ModbusPDU.Analyze(response, out byte function_code, out responseData);
                                 
                    CheckForErrors(responseData, function_code, functionCode);

                    // The expected length counts the function code, which Analyze has removed, so
                    // the data must be one byte shorter. For example, SendOpenFile expects 2, so
                    // the data must be 1 byte.
                    CheckDataLength(responseData, expectedResponseLength - 1, "Invalid data length");
                    return;
                }
                catch (Exception _ex) { 
                    ex = _ex;
                    sendAttempts++;
                }
            }
            while (sendAttempts <= retries);

            throw ex;
        }
        
        /// <summary>
        /// Writes once, then keeps reading and discards each frame whose address differs. The loop
        /// ends only when a frame from the addressed device arrives or when Read throws.
        /// </summary>
        private void SendRequest(byte deviceAddress, byte[] pduFrame, out byte[] response, int expectedResponsePDULength)
        {
            transport.Write(deviceAddress, pduFrame); 
            byte resDevAddr;
            do
            {
                // Wait and ignore responses from bad devices (if there are multiple devices on line)
                transport.Read(out resDevAddr, out response, expectedResponsePDULength);
            }
            while (deviceAddress != resDevAddr);
        }

        private static void CheckDataLength(byte[] data, int expectedLength, string errorMessage = "Invalid data length")
        {
            // Requires an exact match; a longer reply fails just like a shorter one.
            if (data.Length != expectedLength)
                throw new ModbusFrameException(errorMessage, ModbusFrameException.ExceptionType.FRAME_SIZE_ANALYZE);
        }

        /// <summary>
        /// Values of the status byte at EVMEMEX_RESPONSE_STATUS_POSITION.
        /// </summary>
        public enum EVMEMEXResponseStatus
        {
            FS_OK = 0,                //!< Everything is fine
            FS_NO_FILE = 1,           //!< No such file
            FS_ERASE_ERROR = 2,       //!< Can not erase flash memory
            FS_READ_ERROR = 3,        //!< Can not read from file
            FS_WRITE_ERROR = 4,       //!< Can not write to file
            FS_OPEN_ERROR = 5,        //!< Can not open file - flash is busy
            FS_FILE_NOT_OPENED = 6,   //!< No file is opened
            FS_UNKNOWN_ERROR = 0xFF,  //!< Unknown error
        };

        /// <summary>
        /// Runs before the length check, so a reply with the error bit set is rejected here, and
        /// its status byte is read without any length check. An empty data array then throws an
        /// index error, which BuildAndSend also retries.
        /// </summary>
        private static void CheckForErrors(byte[] responseData, byte receivedFunctionCode, FunctionCode_FCU expectedFunctionCode)
        {
            // Bit 7 is the Modbus exception flag; the lower 7 bits must name the requested code.
            // For example, when 0x66 is expected, 0xE6 passes these checks but then throws with
            // the status taken from responseData[0].
            byte receivedFunctionCodeWithoutErrorBit = (byte)(receivedFunctionCode & 0x7F);

            // Codes missing from FunctionCode_FCU are rejected before the comparison, including a
            // code of 0 after masking.
            if (!Enum.IsDefined(typeof(FunctionCode_FCU), (FunctionCode_FCU)receivedFunctionCodeWithoutErrorBit))
            {
                throw new Exception(string.Format("Unknown function code in response: {0}", receivedFunctionCodeWithoutErrorBit));
            }

            if (receivedFunctionCodeWithoutErrorBit != (byte)expectedFunctionCode)
            {
                throw new ModbusFrameException("Invalid FunctionCode in response", ModbusFrameException.ExceptionType.RESPONSE_INVALID_FUNCTION_CODE);
            }

            bool isErrorType = (receivedFunctionCode & 0x80) == 0x80;

            bool isErrorFlagValid = Convert.ToBoolean(receivedFunctionCode & 0x7F);

            if (isErrorType)
            {
                if (isErrorFlagValid)
                {
                    throw new ModbusFrameException(
                        string.Format("Function code ok, server response error bit on. Response status code: {0}", (EVMEMEXResponseStatus)responseData[EVMEMEX_RESPONSE_STATUS_POSITION]),
                        ModbusFrameException.ExceptionType.RESPONSE_ERROR_BIT_ON_FUNCTION_OK);
                }
                else
                {
                    throw new ModbusFrameException(
                        "Response error occured with invalid function code",
                        ModbusFrameException.ExceptionType.RESPONSE_ERROR);
                }
            }
            else
            {
                if (!isErrorFlagValid)
                {
                    throw new ModbusFrameException("Invalid FunctionCode in response", ModbusFrameException.ExceptionType.RESPONSE_INVALID_FUNCTION_CODE);
                }
            }
        }

        /// <summary>
        /// Only 0 (FS_OK) passes. Values missing from EVMEMEXResponseStatus appear as plain numbers
        /// in the message.
        /// </summary>
        private void CheckEVMEMEXResponseOk(byte responseStatus)
        {
            if (responseStatus != 0)
            {
                throw new Exception(string.Format("Response status code: {0}", (EVMEMEXResponseStatus)responseStatus));
            }
        }
        #endregion
    }
}
