/*
 * Builds request PDUs for reading (function 3) and writing (function 16) holding registers, and
 * turns the replies back into register values or the echoed register range. ModbusPDU only splits
 * a PDU into function code and data. Each reply analyzer calls it, then CheckFunctionCode, then
 * checks the data size. Any failed check throws ModbusFrameException, whose Type says which check
 * failed. The builders return a new array through an out parameter and send nothing themselves.
 */
using System;

namespace FCU_Updater.Classes.ModbusFrame
{
    /// <summary>
    /// Thrown by the PDU analyzers. Type lets a caller tell a wrong frame size from a wrong
    /// function code or a device's exception reply without parsing the message.
    /// </summary>
    public class ModbusFrameException : Exception
    {
        public enum ExceptionType
        {
            FRAME_SIZE_ANALYZE,
            RESPONSE_INVALID_FUNCTION_CODE,
            RESPONSE_ERROR_BIT_ON_FUNCTION_OK,
            RESPONSE_ERROR,
        }

        public ExceptionType Type { get; }

        public ModbusFrameException(string message, ExceptionType type) : base(message)
        {
            Type = type;
        }
    }

    /// <summary>
    /// A Modbus PDU: the function code, then its data.
    /// </summary>
    public static class ModbusPDU
    {
        public static void Build(byte functionCode, byte[] data, out byte[] pdu)
        {
            // One byte more than the data, for the function code; a null data array throws here.
            pdu = new byte[data.Length + 1];
            pdu[0] = functionCode;
            data.CopyTo(pdu, 1);
        }

        public static void Analyze(byte[] pdu, out byte functionCode, out byte[] data)
        {
            // Only a null or empty PDU is rejected; a one-byte PDU yields empty data.
            if (pdu == null || pdu.Length < 1)
                throw new ModbusFrameException("Empty PDU", ModbusFrameException.ExceptionType.FRAME_SIZE_ANALYZE);

            functionCode = pdu[0];
            data = new byte[pdu.Length - 1];
            Array.Copy(pdu, 1, data, 0, data.Length);
        }
    }

    /// <summary>
    /// Requests and replies of the standard functions 3 (read holding registers) and 16 (write
    /// multiple registers); every number goes big-endian.
    /// </summary>
    public static class ModbusFunctionPDU
    {
        public static void BuildRequest_Fc3(ushort startRegister, ushort registersCount, out byte[] pdu)
        {
            // Five bytes: function code, start high and low, count high and low; for example,
            // start 0x0102 with count 3 gives the code followed by 01 02 00 03.
            pdu = new byte[] { (byte)FunctionCode.READ_HOLDING_REGISTERS,
                (byte)(startRegister >> 8), (byte)startRegister, (byte)(registersCount >> 8), (byte)registersCount };
        }

        public static void AnalyzeResponse_Fc3(byte[] pdu, out ushort[] registersValues)
        {
            ModbusPDU.Analyze(pdu, out byte functionCode, out byte[] data);
            CheckFunctionCode(functionCode, FunctionCode.READ_HOLDING_REGISTERS);

            // The first data byte is the byte count: it must be even (two bytes per register) and
            // equal to the bytes that follow. For example, data 04 00 0A 01 02 passes and gives
            // registers 10 and 258.
            if (data.Length < 1 || data[0] % 2 != 0 || data[0] != data.Length - 1)
                throw new ModbusFrameException("Invalid byte count", ModbusFrameException.ExceptionType.FRAME_SIZE_ANALYZE);

            registersValues = new ushort[data[0] / 2];
            for (int i = 0; i < registersValues.Length; i++)
                registersValues[i] = (ushort)((data[1 + 2 * i] << 8) | data[2 + 2 * i]);
        }

        public static void BuildRequest_Fc16(ushort startRegister, ushort[] values, out byte[] pdu)
        {
            pdu = new byte[6 + 2 * values.Length];
            pdu[0] = (byte)FunctionCode.WRITE_MULTIPLE_REGISTERS;
            pdu[1] = (byte)(startRegister >> 8);
            pdu[2] = (byte)startRegister;
            pdu[3] = (byte)(values.Length >> 8);
            pdu[4] = (byte)values.Length;
            // After the function code, start and count comes one byte of byte count. For example,
            // start 0x0010 with values {1, 2} continues 00 10 00 02 04 00 01 00 02.
            pdu[5] = (byte)(2 * values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                pdu[6 + 2 * i] = (byte)(values[i] >> 8);
                pdu[7 + 2 * i] = (byte)values[i];
            }
        }

        public static void AnalyzeResponse_Fc16(byte[] pdu, out ushort startRegister, out ushort registersCount)
        {
            ModbusPDU.Analyze(pdu, out byte functionCode, out byte[] data);
            CheckFunctionCode(functionCode, FunctionCode.WRITE_MULTIPLE_REGISTERS);

            // The reply only echoes the start register and count, two big-endian words, so its
            // data is exactly four bytes.
            if (data.Length != 4)
                throw new ModbusFrameException("Invalid data length", ModbusFrameException.ExceptionType.FRAME_SIZE_ANALYZE);

            startRegister = (ushort)((data[0] << 8) | data[1]);
            registersCount = (ushort)((data[2] << 8) | data[3]);
        }

        /// <summary>
        /// A reply with bit 7 of the function code set is the server's exception reply.
        /// </summary>
        private static void CheckFunctionCode(byte received, FunctionCode expected)
        {
            // The low seven bits are checked first, so an exception reply for a different function
            // is reported as an invalid function code, not as RESPONSE_ERROR.
            if ((received & 0x7F) != (byte)expected)
                throw new ModbusFrameException("Invalid FunctionCode in response", ModbusFrameException.ExceptionType.RESPONSE_INVALID_FUNCTION_CODE);
            if ((received & 0x80) != 0)
                throw new ModbusFrameException("Modbus exception reply", ModbusFrameException.ExceptionType.RESPONSE_ERROR);
        }
    }
}
