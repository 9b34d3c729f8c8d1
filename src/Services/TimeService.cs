/*
 * Reads and sets the device's clock and time zone through holding registers, and treats the time
 * registers as UTC. The constructor takes register addresses and value sizes from four child nodes
 * of a template node, at fixed positions for read time, write time, trigger and time zone.
 * GetTimeInfo and SetTime each borrow the shared Modbus master, call GetDeviceTimeInfo or
 * SyncDevice and release the master in a finally block. Both rethrow InvalidOperationException and
 * IOException as DeviceOfflineException; only SetTime logs the IOException. SyncDevice clears the
 * trigger register, writes the time and zone, waits one second and then sets the trigger to 1.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Linq;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Converters;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.ExtensionMethods;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Services;
using Modbus.Device;
using Jalmenex.Configurer.Localization.Properties;
using Jalmenex.Common.Tools.Logging;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис получения/установки времени устройства.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract(IsReference = true)]
    public class TimeService : ITimeService, IDeviceService, ICommunicationRequiredService
    {
        #region Поля и свойства.

        /// <summary>
        /// Объект коммуникации с устройством.
        /// </summary>
        [DataMember]
        private MxDeviceCommunication _mxDeviceCommunication;

        /// <summary>
        /// Позиция ноды чтения даты и времени устройства в провайдере.
        /// </summary>
        private const int TimeReadNodeContainerPosition = 0;
        
        /// <summary>
        /// Позиция ноды записи даты и времени устройства в провайдере.
        /// </summary>
        private const int TimeWriteNodeContainerPosition = 1;
        
        /// <summary>
        /// Позиция ноды триггера в провайдере.
        /// </summary>
        private const int TriggerNodeContainerPosition = 2;

        /// <summary>
        /// Позиция ноды записи часового пояса.
        /// </summary>
        private const int TimeZoneNodeContainerPosition = 3;

        /// <summary>
        /// Размер значения записи даты и времени устройства.
        /// </summary>
        [DataMember]
        private int _timeWriteValueSize;

        /// <summary>
        /// Размер значения чтения даты и времени устройства.
        /// </summary>
        [DataMember]
        private int _timeReadValueSize;

        /// <summary>
        /// Размер значения часового пояса устройства.
        /// </summary>
        [DataMember]
        private int _timeZoneValueSize;

        /// <inheritdoc />
        public MxDeviceCommunication Communication
        {
            get => _mxDeviceCommunication;
            set => _mxDeviceCommunication = value;
        }

        /// <summary>
        /// Адрес базового регистра записи даты и времени устройства.
        /// </summary>
        [DataMember]
        private readonly ushort _timeWriteAddress;
        
        /// <summary>
        /// Адрес базового регистра чтения даты и времени устройства.
        /// </summary>
        [DataMember]
        private readonly ushort _timeReadAddress;

        /// <summary>
        /// Адрес базового регистра записи часового пояса устройства.
        /// </summary>
        [DataMember]
        private readonly ushort _timeZoneAddress;

        /// <summary>
        /// Адрес триггера.
        /// </summary>
        [DataMember]
        private readonly ushort _triggerAddress;
        #endregion

        #region Конструктор.

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="mxDeviceCommunication">Объект коммуникации с устройством.</param>
        /// <param name="node">Нода шаблона.</param>
        public TimeService(MxDeviceCommunication mxDeviceCommunication, Node node)
        {
            _mxDeviceCommunication = mxDeviceCommunication;
            // The node must have at least four children ordered read, write, trigger, time zone; a
            // shorter list fails when it is indexed here.
            _timeWriteAddress = GetRegister(node.Children[TimeWriteNodeContainerPosition]);
            _timeWriteValueSize = node.Children[TimeWriteNodeContainerPosition].Property.ValueSize;
            _timeReadAddress = GetRegister(node.Children[TimeReadNodeContainerPosition]);
            _timeReadValueSize = node.Children[TimeReadNodeContainerPosition].Property.ValueSize;
            // Only the trigger's address is kept; its value size is not read because the trigger
            // is always written as one register.
            _triggerAddress = GetRegister(node.Children[TriggerNodeContainerPosition]);
            _timeZoneAddress = GetRegister(node.Children[TimeZoneNodeContainerPosition]);
            _timeZoneValueSize = node.Children[TimeZoneNodeContainerPosition].Property.ValueSize;
        }

        /// <summary>
        /// Получение значения внутреннего адреса в реестре.
        /// </summary>
        /// <param name="node">Нода шаблона.</param>
        private static ushort GetRegister(Node node)
        {
            // The first InitData modificator gives the register; a null Value gives address 0, and
            // a decoded value above 65535 makes Convert.ToUInt16 throw OverflowException.
            var regNum = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.InitData);
            return regNum.Value == null
                ? (ushort)0 : Convert.ToUInt16(new UnsignedModbusConverter(regNum.Size).Convert(regNum.Value, false));
        }

        /// <summary>
        /// Always true, matching SetTime, which always writes the zone registers.
        /// </summary>
        public bool CanSyncTimeZone => true;

        #endregion

        #region Реализация интерфейса ITime

        /// <inheritdoc />
        public async Task<DeviceTimeInfo> GetTimeInfo()
        {
            try
            {
                try
                {
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    // Two reads, time first and then zone, are made on the same borrowed master.
                    return await GetDeviceTimeInfo(master, _mxDeviceCommunication.ModbusAddress);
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
            catch (IOException e)
            {
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
        }

        /// <inheritdoc />
        public async Task SetTime(DeviceTimeInfo deviceTimeInfo)
        {
            try
            {
                try
                {
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    // IOException from SyncDevice, including its wrapped write errors, is logged
                    // below and then converted.
                    await SyncDevice(master, _mxDeviceCommunication.ModbusAddress, deviceTimeInfo);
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
            catch (IOException e)
            {
                JalmenexLogging.LogErrorMessage(typeof(TimeService), nameof(SetTime), "", e.Message, "");
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
        }        

        #endregion
        public string Name => nameof(TimeService);

        internal async Task<TimeZoneInfo> GetTimeZone(ModbusMaster master, byte slaveAddress)
        {
            // Reads only the zone registers, with the same register-count rule as
            // GetDeviceTimeInfo.
            var converter = new TimeZoneConverter(_timeZoneValueSize);
            var regs = await master.ReadHoldingRegistersAsync(slaveAddress,
                _timeZoneAddress, (ushort)(_timeZoneValueSize > 1 ? _timeZoneValueSize / 2 : 1));
            return (TimeZoneInfo)converter.Convert(regs.FromModbusUshorts(), false);
        }

        private async Task SyncDevice(ModbusMaster master, byte slaveAddress, DeviceTimeInfo deviceTimeInfo)
        {
            // The trigger is cleared to 0 before any time or zone write.
            await master.WriteMultipleRegistersAsync(slaveAddress,
                _triggerAddress, new ushort[] { 0x0000 }); // нужно записать 2 раза чтобы перезаписалось наверняка
            await master.WriteMultipleRegistersAsync(slaveAddress,
                _triggerAddress, new ushort[] { 0x0000 });
            // With the kind set to Unspecified, ConvertTimeToUtc reads the value as a time in
            // deviceTimeInfo.TimeZone; a Local or Utc kind that does not match that zone would
            // make it throw.
            var dateTime = DateTime.SpecifyKind(deviceTimeInfo.DateTime, DateTimeKind.Unspecified);
            // The written instant is 3 seconds later than requested, in UTC; for example, 12:00:00
            // in a UTC+3 zone is written as 09:00:03. A time that does not exist in that zone,
            // such as one skipped by a daylight-saving change, makes ConvertTimeToUtc throw
            // ArgumentException.
            var writeBytes = new DateTimeConveter(_timeWriteValueSize)
                .ConvertBack(TimeZoneInfo.ConvertTimeToUtc(dateTime.AddSeconds(3), deviceTimeInfo.TimeZone));
            try
            {
                // ToModbusUshorts turns the converted bytes into register values; any write
                // failure becomes an IOException naming dateTimeRaw and the address.
                await master.WriteMultipleRegistersAsync(slaveAddress,
                    _timeWriteAddress, writeBytes.ToModbusUshorts());
            }
            catch (Exception)
            {
                throw new IOException(string.Format(Resources.TimeWritingError, "dateTimeRaw", _timeWriteAddress));
            }

            var writeTimeZoneBytes = new TimeZoneConverter(_timeZoneValueSize)
                .ConvertBack(deviceTimeInfo.TimeZone);
            try
            {
                // The zone is written after the time, so if this write fails, the new time is
                // already written but the trigger stays 0.
                await master.WriteMultipleRegistersAsync(slaveAddress,
                    _timeZoneAddress, writeTimeZoneBytes.ToModbusUshorts());
            }
            catch (Exception)
            {
                throw new IOException(string.Format(Resources.TimeWritingError, "timeZoneRaw", _timeZoneAddress));
            }

            // The trigger is set to 1 only after both writes and a one-second pause; any earlier
            // failure leaves it at 0.
            await Task.Delay(1000);
            await master.WriteMultipleRegistersAsync(slaveAddress,
                _triggerAddress, new ushort[] { 0x0001 });
        }

        private async Task<DeviceTimeInfo> GetDeviceTimeInfo(ModbusMaster master, byte slaveAddress)
        {
            var converter = new DateTimeConveter(_timeReadValueSize);
            // The value size is halved to get the register count, with at least one register: 8
            // gives 4, 5 gives 2 and 1 gives 1.
            var registryCount = (ushort)(_timeReadValueSize > 1 ? _timeReadValueSize / 2 : 1);
            var regs = await master.ReadHoldingRegistersAsync(slaveAddress,
                _timeReadAddress, registryCount);
            // The decoded DateTime is taken as UTC in the conversion below.
            var deviceDateTime = (DateTime)converter.Convert(regs.FromModbusUshorts(), false);

            var timeZoneConverter = new TimeZoneConverter(_timeZoneValueSize);
            var registryCountTimeZone = (ushort)(_timeZoneValueSize > 1 ? _timeZoneValueSize / 2 : 1);
            var regsTimeZone = await master.ReadHoldingRegistersAsync(slaveAddress,
                _timeZoneAddress, registryCountTimeZone);
            var deviceTimeZone = (TimeZoneInfo)timeZoneConverter.Convert(regsTimeZone.FromModbusUshorts(), false);

            // Shifts the device time into the device's own zone; for example, 09:00 UTC in a UTC+3
            // zone becomes 12:00.
            deviceDateTime = TimeZoneInfo.ConvertTimeFromUtc(deviceDateTime, deviceTimeZone);

            // Returns the local time together with its zone, the same pair that SetTime takes.
            return new DeviceTimeInfo(deviceDateTime, deviceTimeZone);
        }
    }
}
