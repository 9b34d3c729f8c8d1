/*
 * Locates the gateway's RS485 mode register and routing table in a settings node tree, then writes
 * the mode and reads or writes routing table records over Modbus. The constructor searches the
 * tree for the register addresses and value sizes and collects language codes. Without a match, an
 * address stays 0. Each public method takes the communication's shared Modbus master, makes one
 * request through a private task and releases the master in a finally block. The private tasks
 * turn any failure into an IOException carrying the register address. The public layer reports an
 * IOException or InvalidOperationException as DeviceOfflineException, logging only the
 * IOException.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Jalmenex.Common.Tools.Logging;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Converters;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.DeviceStructs.Gateway;
using CommonMxCommunication.ExtensionMethods;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Strategies.Auxiliary;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Only DataMember fields survive data contract serialization; IsReference makes an instance
    /// reached through several paths serialize once and come back as one shared object.
    /// </summary>
    [DataContract(IsReference = true)]
    internal class UniversalGatewayService : IUniversalGatewayService
    {
        /// <summary>
        /// Milliseconds awaited before a request; record reads and writes await it twice, once in
        /// the public method and once in the private task.
        /// </summary>
        private const int RequestDelay = 10;

        [DataMember]
        private MxDeviceCommunication _mxDeviceCommunication;

        /// <summary>
        /// Stays 0 when no node carries the ModeSetting UID or its InitData modificator has no
        /// value, so a mode write then goes to register 0.
        /// </summary>
        [DataMember]
        private ushort _RS485ModeAddress;
        [DataMember]
        private int _RS485ModeValueSize;

        /// <summary>
        /// Start register of the routing table; record i starts half of i times the record size
        /// past it, the size counting bytes packed two per register.
        /// </summary>
        [DataMember]
        private ushort _RoutingTableAddress;
        [DataMember]
        private int _RoutingTableRecordValueSize;
        /// <summary>
        /// Language codes sorted ascending, handed to every StringConverter that encodes or decodes
        /// a record.
        /// </summary>
        [DataMember] 
        private readonly int[] _loc;
        [DataMember]
        private int _uartMasterMask;
        [DataMember]
        private int _ethernetMasterMask;

        public MxDeviceCommunication Communication
        {
            get { return _mxDeviceCommunication; }
            set { _mxDeviceCommunication = value; }
        }

        public string Name => nameof(UniversalGatewayService);

        public int UartMasterMask => _uartMasterMask;
        public int EthernetMasterMask => _ethernetMasterMask;

        /// <summary>
        /// The masks come from the device and the addresses, sizes and languages from the node, all
        /// set once here.
        /// </summary>
        public UniversalGatewayService(MxProtocolDevice device, MxDeviceCommunication mxDeviceCommunication, Node node)
        {
            _mxDeviceCommunication = mxDeviceCommunication;
            InitializeMasterMasks(device);
            SetAddressByUid(node, UniversalGatewaySettingsUID.ModeSetting);
            SetAddressByUid(node, UniversalGatewaySettingsUID.Routes);
            SetValueSizeByUid(node, UniversalGatewaySettingsUID.ModeSetting);
            SetValueSizeByUid(node, UniversalGatewaySettingsUID.Routes);
            // Filters on the low four bits of the cast header matching a supported modificator,
            // but stores the full cast value.
            _loc = node.Modificators.Where(mod => mod.IsLanguage()
                                                  && SupportedLanguages.LanguageToModificator.Values.Any(m => m.Modificator == (SupportedLanguages.CastLanguage(mod.Header) & 0x0F)))
                .Select(m => SupportedLanguages.CastLanguage(m.Header))
                .OrderBy(t => t)
                .ToArray();
        }

        private void InitializeMasterMasks(MxProtocolDevice device)
        {
            _uartMasterMask = NetworkContainersAnalyst.GetUartMasterMask(device);
            _ethernetMasterMask = NetworkContainersAnalyst.GetEthernetMasterMask(device);
        }

        /// <summary>
        /// Depth-first search that stops descending at a matching node but still visits its
        /// siblings, so when several nodes match, the last one reached sets the field.
        /// </summary>
        private void SetAddressByUid(Node node, int uid)
        {
            if (node.UidType == uid)
            {
                switch (uid)
                {
                    case UniversalGatewaySettingsUID.Routes:
                        _RoutingTableAddress = GetRegister(node);
                        break;
                    case UniversalGatewaySettingsUID.ModeSetting:
                        _RS485ModeAddress = GetRegister(node);
                        break;
                }
            }
            else
            {
                foreach (var child in node.Children)
                {
                    SetAddressByUid(child, uid);
                }
            }
        }
        /// <summary>
        /// Same walk as SetAddressByUid, but stores the matching node's Property.ValueSize.
        /// </summary>
        private void SetValueSizeByUid(Node node, int uid)
        {
            if (node.UidType == uid)
            {
                switch (uid)
                {
                    case UniversalGatewaySettingsUID.Routes:
                        _RoutingTableRecordValueSize = node.Property.ValueSize;
                        break;
                    case UniversalGatewaySettingsUID.ModeSetting:
                        _RS485ModeValueSize = node.Property.ValueSize;
                        break;
                }
            }
            else
            {
                foreach (var child in node.Children)
                {
                    SetValueSizeByUid(child, uid);
                }
            }
        }
        /// <summary>
        /// The address is the InitData modificator's raw value decoded as an unsigned number of the
        /// modificator's size. Convert.ToUInt16 throws OverflowException above 65535.
        /// </summary>
        private static ushort GetRegister(Node node)
        {
            var modificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.InitData);
            if (modificator.Value == null)
            {
                return 0;
            }
            var converter = new UnsignedModbusConverter(modificator.Size);
            return  Convert.ToUInt16(converter.Convert(modificator.Value, false));
        }

        /// <summary>
        /// Callers see only DeviceOfflineException for communication failures raised here.
        /// </summary>
        public async Task SetMasterConfiguration(ushort mode)
        {
            try
            {
                try
                {
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    await SetRs485ModeTask(master, _mxDeviceCommunication.ModbusAddress, mode);
                }
                finally
                {
                    _mxDeviceCommunication.ReleaseModbusMaster();
                }
            }
            catch (InvalidOperationException e)
            {
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
            catch (System.IO.IOException e)
            {
                JalmenexLogging.LogErrorMessage(typeof (UniversalGatewayService), nameof (SetMasterConfiguration), string.Empty, e.Message);
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
        }

        public async Task SetRs485ModeTask(Modbus.Device.ModbusMaster master, byte slaveAddress, ushort mode)
        {
            try
            {
                // Writes one register holding the mode value.
                await master.WriteMultipleRegistersAsync(slaveAddress, _RS485ModeAddress, new[] { mode });
            }
            catch (Exception)
            {
                throw new System.IO.IOException(
                    string.Format(Jalmenex.Configurer.Localization.Properties.Resources.UniversalGateway_WritingError, "mode", this._RS485ModeAddress));
            }
        }

        /// <summary>
        /// The record index is not range-checked here.
        /// </summary>
        public async Task WriteRoutingTableRecord(string record, int recordIndex)
        {
            try
            {
                try
                {
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    await Task.Delay(RequestDelay);
                    await WriteRecordTask(master, _mxDeviceCommunication.ModbusAddress, record, recordIndex);
                }
                finally
                {
                    _mxDeviceCommunication.ReleaseModbusMaster();
                }
            }
            catch (InvalidOperationException e)
            {
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
            catch (System.IO.IOException e)
            {
                JalmenexLogging.LogErrorMessage(typeof(UniversalGatewayService), nameof(WriteRoutingTableRecord), string.Empty, e.Message);
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
        }

        private async Task WriteRecordTask(Modbus.Device.ModbusMaster master, byte slaveAddress, string record, int recordIndex)
        {
            try
            {
                // Encodes the string into exactly the record's byte size using the stored language
                // codes; ToModbusUshorts then packs the bytes into registers.
                var converter = new StringConverter(_RoutingTableRecordValueSize, _loc);
                var recordRaw = converter.ConvertBack(record);
                // Multiplication happens before halving: address 100, size 32, index 3 gives 100 +
                // 96 / 2 = 148. A result above 65535 throws and is reported as a write error.
                ushort recordAddress = Convert.ToUInt16(_RoutingTableAddress + _RoutingTableRecordValueSize * recordIndex / 2);
                await Task.Delay(RequestDelay);
                await master.WriteMultipleRegistersAsync(slaveAddress, recordAddress, recordRaw.ToModbusUshorts());
            }
            catch (Exception)
            {
                throw new System.IO.IOException(
                    string.Format(Jalmenex.Configurer.Localization.Properties.Resources.UniversalGateway_WritingError, "record", this._RoutingTableAddress + this._RoutingTableRecordValueSize * recordIndex / 2));
            }
        }

        /// <summary>
        /// Returns the record decoded as text; errors surface as DeviceOfflineException as in the
        /// write path.
        /// </summary>
        public async Task<string> ReadRoutingTableRecord(int recordIndex)
        {
            try
            {
                try
                {
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    await Task.Delay(RequestDelay);
                    return await ReadRecordTask(master, _mxDeviceCommunication.ModbusAddress, recordIndex);
                }
                finally
                {
                    _mxDeviceCommunication.ReleaseModbusMaster();
                }
            }
            catch (InvalidOperationException e)
            {
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
            catch (System.IO.IOException e)
            {
                JalmenexLogging.LogErrorMessage(typeof(UniversalGatewayService), nameof(ReadRoutingTableRecord), string.Empty, e.Message);
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
        }
      
        private async Task<string> ReadRecordTask(Modbus.Device.ModbusMaster master, byte slaveAddress, int recordIndex)
        {
            try
            {
                var converter = new StringConverter(_RoutingTableRecordValueSize, _loc);
                // Same address formula as WriteRecordTask, so a record written at an index reads
                // back from that index.
                var recordAddress =
                    Convert.ToUInt16(_RoutingTableAddress + _RoutingTableRecordValueSize * recordIndex / 2);
                await Task.Delay(RequestDelay);
                // The register count is half the record size with integer division, so an odd size
                // of 33 reads 16 registers and drops the last byte.
                var result = await master.ReadHoldingRegistersAsync(slaveAddress,
                    recordAddress,
                    (ushort)(_RoutingTableRecordValueSize / 2));

                // FromModbusUshorts unpacks the registers into bytes, which the converter decodes
                // into a string.
                return (string)converter.Convert(result.FromModbusUshorts(), false);
            }
            catch (Exception)
            {
                // The field-name slot of the reading message gets an empty string; only the
                // address identifies the failed record.
                throw new System.IO.IOException(
                    string.Format(Jalmenex.Configurer.Localization.Properties.Resources.UniversalGateway_ReadingError, "", this._RoutingTableAddress + this._RoutingTableRecordValueSize * recordIndex / 2));
            }
        }
    }
}
