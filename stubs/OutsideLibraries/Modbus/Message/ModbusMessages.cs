// Stand-in for the Modbus master library (Modbus.Message): builds the request PDUs of the
// functions the master uses and checks and reads their response PDUs (Modbus application
// protocol V1.1b3 layouts; no slave address, no CRC).
using System;
using System.IO;
using System.Linq;
using Modbus.Data;
using Modbus.Utility;

namespace Modbus.Message
{
    public static class ModbusMessages
    {
        public const byte ReadHoldingRegisters = 3;
        public const byte WriteMultipleRegisters = 16;
        public const byte ReadFileRecord = 20;
        public const byte WriteFileRecord = 21;

        /// <summary>FC 3: [03][start hi][start lo][count hi][count lo], count 1..125.</summary>
        public static byte[] ReadHoldingRegistersRequest(ushort startAddress, ushort count)
        {
            if (count < 1 || count > 125)
                throw new ArgumentOutOfRangeException(nameof(count), count, "From 1 to 125 registers can be read at once.");
            var pdu = new byte[5];
            pdu[0] = ReadHoldingRegisters;
            ModbusUtility.WriteUInt16(pdu, 1, startAddress);
            ModbusUtility.WriteUInt16(pdu, 3, count);
            return pdu;
        }

        /// <summary>FC 3 response: [03][byte count = 2 * count][registers, high byte first].</summary>
        public static ushort[] ReadHoldingRegistersResponse(byte[] response, ushort count)
        {
            if (response.Length < 2 || response[1] != count * 2 || response.Length != 2 + count * 2)
                throw new IOException($"The response holds {(response.Length < 2 ? 0 : response[1])} bytes, {count * 2} were expected.");
            return ModbusUtility.NetworkRegisters(response, 2, count);
        }

        /// <summary>FC 16: [10][start 2][count 2][byte count][values, high byte first], count 1..123.</summary>
        public static byte[] WriteMultipleRegistersRequest(ushort startAddress, ushort[] values)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            if (values.Length < 1 || values.Length > 123)
                throw new ArgumentOutOfRangeException(nameof(values), values.Length, "From 1 to 123 registers can be written at once.");
            var pdu = new byte[6 + values.Length * 2];
            pdu[0] = WriteMultipleRegisters;
            ModbusUtility.WriteUInt16(pdu, 1, startAddress);
            ModbusUtility.WriteUInt16(pdu, 3, (ushort)values.Length);
            pdu[5] = (byte)(values.Length * 2);
            Array.Copy(ModbusUtility.NetworkBytes(values), 0, pdu, 6, values.Length * 2);
            return pdu;
        }

        /// <summary>FC 16 response: [10][start 2][count 2], the same start and count as asked.</summary>
        public static void WriteMultipleRegistersResponse(byte[] response, ushort startAddress, ushort count)
        {
            if (response.Length != 5 || ModbusUtility.ReadUInt16(response, 1) != startAddress || ModbusUtility.ReadUInt16(response, 3) != count)
                throw new IOException($"The device did not confirm the write of {count} registers at {startAddress}.");
        }

        /// <summary>
        /// FC 20 with one sub-request: [14][byte count = 7][06][file 2][record 2][record length 2],
        /// the record length in registers.
        /// </summary>
        public static byte[] ReadFileRecordRequest(ushort fileNumber, ushort recordNumber, ushort recordLength)
        {
            var pdu = new byte[9];
            pdu[0] = ReadFileRecord;
            pdu[1] = 7;
            pdu[2] = FileRecord.ReferenceType;
            ModbusUtility.WriteUInt16(pdu, 3, fileNumber);
            ModbusUtility.WriteUInt16(pdu, 5, recordNumber);
            ModbusUtility.WriteUInt16(pdu, 7, recordLength);
            return pdu;
        }

        /// <summary>
        /// FC 20 response with one sub-response: [14][response data length][file response length =
        /// 1 + data bytes][06][data]. The data may be shorter than asked, never longer.
        /// </summary>
        public static FileRecord ReadFileRecordResponse(byte[] response, ushort fileNumber, ushort recordNumber, ushort recordLength)
        {
            if (response.Length < 4 || response[1] != response.Length - 2 || response[2] != response.Length - 3
                || response[3] != FileRecord.ReferenceType)
                throw new IOException("The file record response is malformed.");
            var dataLength = response[2] - 1;
            if (dataLength % 2 != 0 || dataLength > recordLength * 2)
                throw new IOException($"The file record response holds {dataLength} bytes, at most {recordLength * 2} were asked.");
            return new FileRecord(fileNumber, recordNumber, response.Skip(4).ToArray());
        }

        /// <summary>
        /// FC 21 with one sub-request: [15][request data length = 7 + data bytes][06][file 2][record 2]
        /// [record length 2][data], the record length in registers.
        /// </summary>
        public static byte[] WriteFileRecordRequest(FileRecord record)
        {
            if (record.Data.Length % 2 != 0)
                throw new ArgumentException("A file record holds whole registers.", nameof(record));
            if (7 + record.Data.Length > 251)
                throw new ArgumentException("The file record does not fit one request.", nameof(record));
            var pdu = new byte[9 + record.Data.Length];
            pdu[0] = WriteFileRecord;
            pdu[1] = (byte)(7 + record.Data.Length);
            pdu[2] = FileRecord.ReferenceType;
            ModbusUtility.WriteUInt16(pdu, 3, record.FileNumber);
            ModbusUtility.WriteUInt16(pdu, 5, record.RecordNumber);
            ModbusUtility.WriteUInt16(pdu, 7, (ushort)(record.Data.Length / 2));
            Array.Copy(record.Data, 0, pdu, 9, record.Data.Length);
            return pdu;
        }

        /// <summary>FC 21 response: the device echoes the request.</summary>
        public static void WriteFileRecordResponse(byte[] response, byte[] request)
        {
            if (!response.SequenceEqual(request))
                throw new IOException("The device did not confirm the file record write.");
        }
    }
}
