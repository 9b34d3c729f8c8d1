// Stand-in for an MX-series controller (the configurator's side): the device at the other end of
// the Modbus master. It answers real Modbus PDUs: holding registers (functions 3 and 16) and
// numbered files (functions 20 and 21); a request for a register or file it does not hold gets
// exception 2. It holds the identity registers, the parameters' registers, its program file
// (current 0xFFF0 and default 0xFFE0, built from its description and encrypted with its
// password) and a raw byte channel for the traffic sniffer.
//
// Extension points: FileWritten (a whole file arrived by function 21: password 16, restart
// 0xDEAD, firmware 0x90...), RegistersWritten (time, gateway and sniffer registers), Files (status
// file 1, archive index 0x4000 and parts 0x1000...), EnqueueRaw (sniffed packets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Modbus;
using Modbus.IO;
using Modbus.Message;

namespace ConfiguratorSide.DeviceStandIn
{
    public partial class StandInDevice : IModbusTransportChannel
    {
        public const ushort CurrentProgramFile = 0xFFF0;
        public const ushort DefaultProgramFile = 0xFFE0;

        private const byte IllegalFunction = 1;
        private const byte IllegalDataAddress = 2;
        private const byte IllegalDataValue = 3;
        private const int RecordBytes = 128;

        /// <summary>Devices by address ("host:port"), so a communication loaded from a file finds its device again.</summary>
        private static readonly Dictionary<string, StandInDevice> Network = new Dictionary<string, StandInDevice>(StringComparer.OrdinalIgnoreCase);

        private readonly object _sync = new object();
        private readonly Dictionary<ushort, List<byte>> _incomingFiles = new Dictionary<ushort, List<byte>>();
        private readonly Queue<byte> _rawOut = new Queue<byte>();
        private readonly List<byte> _rawIn = new List<byte>();

        public StandInDevice(DeviceDescription description)
        {
            Description = description ?? throw new ArgumentNullException(nameof(description));
            SlaveAddress = description.SlaveAddress;
            Password = description.Password;
            Host = description.Host;
            Port = description.Port;

            SetString(0xF000, 16, description.Name);
            SetString(0xF010, 16, description.FirmwareVersion);
            SetString(0xF030, 16, description.ProtocolVersion);
            SetString(0xF084, 16, description.FactoryNumber);
            if (description.AlgorithmName != null) SetString(0xF050, 16, description.AlgorithmName);
            if (description.AlgorithmGroup != null) SetString(0xF060, 4, description.AlgorithmGroup);
            if (description.AlgorithmNumber != null) SetString(0xF064, 4, description.AlgorithmNumber);
            if (description.AlgorithmVersion != null) SetString(0xF068, 4, description.AlgorithmVersion);

            foreach (var node in description.AllNodes.Where(node => !node.IsFolder && node.Register != null))
                SetBytes(node.Register.Value, ProgramBuilder.RegisterBytes(node, node.Value));

            RebuildProgram();
            lock (Network)
                Network[Address] = this;
        }

        public static StandInDevice Load(string path) => new StandInDevice(DeviceDescription.Load(path));

        public static StandInDevice Parse(string xml) => new StandInDevice(DeviceDescription.Parse(xml));

        /// <summary>The device last created at that address, or null.</summary>
        public static StandInDevice AtAddress(string address)
        {
            lock (Network)
                return Network.TryGetValue(address ?? "", out var device) ? device : null;
        }

        public DeviceDescription Description { get; }
        public byte SlaveAddress { get; set; }
        public string Password { get; set; }
        public string Host { get; }
        public int Port { get; }
        public string Address => Host + ":" + Port;

        /// <summary>While set, every request fails with IOException, as a lost device does.</summary>
        public bool IsOffline { get; set; }

        /// <summary>Holding registers by address. Lock SyncRoot when changing them while in use.</summary>
        public Dictionary<ushort, ushort> Registers { get; } = new Dictionary<ushort, ushort>();

        /// <summary>Numbered files by number: those the device offers and those written to it.</summary>
        public Dictionary<ushort, byte[]> Files { get; } = new Dictionary<ushort, byte[]>();

        public object SyncRoot => _sync;

        /// <summary>Called (under the lock) after a whole file arrived; throw SlaveException to refuse it.</summary>
        public Action<ushort, byte[]> FileWritten { get; set; }

        /// <summary>Called (under the lock) after registers were written: start address and values.</summary>
        public Action<ushort, ushort[]> RegistersWritten { get; set; }

        /// <summary>Builds the program from the description and the present password, as current and default program.</summary>
        public void RebuildProgram()
        {
            var program = ProgramBuilder.Build(Description, Password);
            lock (_sync)
            {
                Files[CurrentProgramFile] = program;
                Files[DefaultProgramFile] = program;
                BuildStatusFile();
                BuildArchive();
            }
        }

        /// <summary>Puts the value bytes into the registers from start on (register i = bytes 2i, 2i+1).</summary>
        public void SetBytes(ushort start, byte[] bytes)
        {
            lock (_sync)
                for (var i = 0; i < (bytes.Length + 1) / 2; i++)
                    Registers[(ushort)(start + i)] = (ushort)(bytes[2 * i] | (2 * i + 1 < bytes.Length ? bytes[2 * i + 1] << 8 : 0));
        }

        /// <summary>The bytes of count registers from start on (register i = bytes 2i, 2i+1).</summary>
        public byte[] GetBytes(ushort start, int count)
        {
            lock (_sync)
                return Enumerable.Range(start, count).SelectMany(address => BitConverter.GetBytes(Registers[(ushort)address])).ToArray();
        }

        /// <summary>Text in code page 1251, zero-padded to count registers.</summary>
        public void SetString(ushort start, int count, string text)
        {
            var bytes = Encoding.GetEncoding(1251).GetBytes(text ?? "").Take(count * 2).ToArray();
            SetBytes(start, bytes.Concat(new byte[count * 2 - bytes.Length]).ToArray());
        }

        #region Raw channel (sniffer)

        /// <summary>Bytes the device sends on its raw channel (e.g. sniffed packets).</summary>
        public void EnqueueRaw(byte[] bytes)
        {
            lock (_sync)
                foreach (var b in bytes)
                    _rawOut.Enqueue(b);
        }

        /// <summary>Takes at most count bytes the device has sent on its raw channel.</summary>
        public byte[] TakeRaw(int count)
        {
            lock (_sync)
            {
                ThrowIfOffline();
                var bytes = new List<byte>();
                while (bytes.Count < count && _rawOut.Count > 0)
                    bytes.Add(_rawOut.Dequeue());
                return bytes.ToArray();
            }
        }

        /// <summary>Bytes the configurator writes to the raw channel.</summary>
        public void ReceiveRaw(byte[] bytes)
        {
            lock (_sync)
            {
                ThrowIfOffline();
                _rawIn.AddRange(bytes);
            }
        }

        /// <summary>All bytes the configurator has written to the raw channel.</summary>
        public byte[] RawReceived
        {
            get { lock (_sync) return _rawIn.ToArray(); }
        }

        #endregion

        #region Modbus

        public byte[] Send(byte slaveAddress, byte[] requestPdu)
        {
            lock (_sync)
            {
                ThrowIfOffline();
                if (slaveAddress != SlaveAddress)
                    throw new TimeoutException($"No device with slave address {slaveAddress} answers.");
                try
                {
                    switch (requestPdu[0])
                    {
                        case ModbusMessages.ReadHoldingRegisters: return ReadRegisters(requestPdu);
                        case ModbusMessages.WriteMultipleRegisters: return WriteRegisters(requestPdu);
                        case ModbusMessages.ReadFileRecord: return ReadFileRecord(requestPdu);
                        case ModbusMessages.WriteFileRecord: return WriteFileRecord(requestPdu);
                        default: throw new SlaveException(requestPdu[0], IllegalFunction);
                    }
                }
                catch (SlaveException e)
                {
                    return new[] { (byte)(requestPdu[0] | 0x80), e.SlaveExceptionCode };
                }
                catch (IndexOutOfRangeException)
                {
                    return new[] { (byte)(requestPdu[0] | 0x80), IllegalDataValue };
                }
            }
        }

        private void ThrowIfOffline()
        {
            if (IsOffline)
                throw new IOException($"The device at {Address} does not answer.");
        }

        private static ushort Word(byte[] pdu, int offset) => (ushort)(pdu[offset] << 8 | pdu[offset + 1]);

        private static void CheckHeld(bool held, byte functionCode)
        {
            if (!held)
                throw new SlaveException(functionCode, IllegalDataAddress);
        }

        private byte[] ReadRegisters(byte[] pdu)
        {
            var start = Word(pdu, 1);
            var count = Word(pdu, 3);
            var addresses = Enumerable.Range(start, count).Select(a => (ushort)a).ToList();
            CheckHeld(addresses.All(Registers.ContainsKey), pdu[0]);
            RegistersRead?.Invoke(start, count);
            return new[] { pdu[0], (byte)(count * 2) }
                .Concat(addresses.SelectMany(a => new[] { (byte)(Registers[a] >> 8), (byte)Registers[a] }))
                .ToArray();
        }

        private byte[] WriteRegisters(byte[] pdu)
        {
            var start = Word(pdu, 1);
            var count = Word(pdu, 3);
            var values = Enumerable.Range(0, count).Select(i => Word(pdu, 6 + 2 * i)).ToArray();
            CheckHeld(Enumerable.Range(start, count).All(a => Registers.ContainsKey((ushort)a)), pdu[0]);
            for (var i = 0; i < count; i++)
                Registers[(ushort)(start + i)] = values[i];
            RegistersWritten?.Invoke(start, values);
            ApplyClock(start, values);
            return pdu.Take(5).ToArray();
        }

        /// <summary>One sub-request [06][file][record][length in registers]; answers that part of the file.</summary>
        private byte[] ReadFileRecord(byte[] pdu)
        {
            var file = Word(pdu, 3);
            var offset = Word(pdu, 5) * RecordBytes;
            var length = Word(pdu, 7) * 2;
            CheckHeld(Files.TryGetValue(file, out var content) && offset <= content.Length, pdu[0]);
            var data = content.Skip(offset).Take(length).ToList();
            if (data.Count % 2 != 0)
                data.Add(0);
            return new[] { pdu[0], (byte)(data.Count + 2), (byte)(data.Count + 1), pdu[2] }.Concat(data).ToArray();
        }

        /// <summary>
        /// One sub-request [06][file][record][length][data]; record 0 starts the file, a record
        /// shorter than 128 bytes (or empty) ends it. The device echoes the request.
        /// </summary>
        private byte[] WriteFileRecord(byte[] pdu)
        {
            var file = Word(pdu, 3);
            var record = Word(pdu, 5);
            var data = pdu.Skip(9).Take(Word(pdu, 7) * 2).ToArray();
            if (record == 0)
                _incomingFiles[file] = new List<byte>();
            CheckHeld(_incomingFiles.TryGetValue(file, out var content) && content.Count == record * RecordBytes, pdu[0]);
            content.AddRange(data);
            if (data.Length < RecordBytes)
            {
                _incomingFiles.Remove(file);
                OnFileWritten(file, content.ToArray());
            }
            return pdu;
        }

        /// <summary>A whole file arrived: the hook may refuse it, else it is kept under its number.</summary>
        private void OnFileWritten(ushort file, byte[] content)
        {
            FileWritten?.Invoke(file, content);
            ReceiveFirmware(file, content);
            if (TakePasswordOrRestartFile(file, content)) return;
            Files[file] = content;
        }

        #endregion
    }
}
