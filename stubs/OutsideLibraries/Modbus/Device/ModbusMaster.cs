// Stand-in for the Modbus master library (Modbus.Device): a Modbus master that builds the request
// PDUs, sends each one through its transport to the device and reads the response PDUs.
// Numbered files are moved in records of RecordLength registers; the record that comes back
// (or goes out) shorter than that, possibly empty, is the last one of the file.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Modbus.Data;
using Modbus.IO;
using Modbus.Message;

namespace Modbus.Device
{
    public class ModbusMaster : IModbusMaster
    {
        /// <summary>Registers in one file record (128 bytes).</summary>
        public const ushort RecordLength = 64;

        public ModbusMaster(IModbusTransportChannel channel)
        {
            Transport = new ModbusTransport(channel);
        }

        public ModbusTransport Transport { get; }

        public async Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort count)
        {
            var request = ModbusMessages.ReadHoldingRegistersRequest(startAddress, count);
            var response = await Transport.UnicastMessageAsync(slaveAddress, request).ConfigureAwait(false);
            return ModbusMessages.ReadHoldingRegistersResponse(response, count);
        }

        public async Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var request = ModbusMessages.WriteMultipleRegistersRequest(startAddress, data);
            var response = await Transport.UnicastMessageAsync(slaveAddress, request).ConfigureAwait(false);
            ModbusMessages.WriteMultipleRegistersResponse(response, startAddress, (ushort)data.Length);
        }

        public async Task<byte[]> ReadFileRecordAsync(byte slaveAddress, ushort fileNumber, CancellationToken cancellationToken = default)
        {
            var content = new List<byte>();
            for (var recordNumber = 0; ; recordNumber++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (recordNumber > ushort.MaxValue)
                    throw new InvalidOperationException($"File {fileNumber} has more records than can be addressed.");
                var request = ModbusMessages.ReadFileRecordRequest(fileNumber, (ushort)recordNumber, RecordLength);
                var response = await Transport.UnicastMessageAsync(slaveAddress, request).ConfigureAwait(false);
                var record = ModbusMessages.ReadFileRecordResponse(response, fileNumber, (ushort)recordNumber, RecordLength);
                content.AddRange(record.Data);
                if (record.Data.Length < RecordLength * 2)
                    return content.ToArray();
            }
        }

        /// <summary>
        /// Writes the whole file in records 0, 1, 2... (function 21). Data of odd length gets a
        /// zero byte so that it fills whole registers. When the data is a whole number of records,
        /// an empty record follows to mark the end. Progress gets the percentage written.
        /// </summary>
        internal async Task WriteFileAsync(byte slaveAddress, ushort fileNumber, byte[] data, Action<int> progress)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            const int recordBytes = RecordLength * 2;
            var recordCount = data.Length / recordBytes + 1;
            if (recordCount - 1 > ushort.MaxValue)
                throw new ArgumentException($"The data does not fit the records of file {fileNumber}.", nameof(data));

            for (var recordNumber = 0; recordNumber < recordCount; recordNumber++)
            {
                var offset = recordNumber * recordBytes;
                var length = Math.Min(recordBytes, data.Length - offset);
                var recordData = new byte[length + length % 2];
                Array.Copy(data, offset, recordData, 0, length);
                var request = ModbusMessages.WriteFileRecordRequest(new FileRecord(fileNumber, (ushort)recordNumber, recordData));
                var response = await Transport.UnicastMessageAsync(slaveAddress, request).ConfigureAwait(false);
                ModbusMessages.WriteFileRecordResponse(response, request);
                progress?.Invoke(data.Length == 0 ? 100 : (offset + length) * 100 / data.Length);
            }
        }
    }
}
