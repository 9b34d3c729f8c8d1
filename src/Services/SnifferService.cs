/*
 * Switches the device's sniffer mode on and off by writing one holding register, and passes raw
 * packets through the device connection. The register address is read once, at construction, from
 * the template node's InitData modificator. StartSnifferAsync writes 1 and then locks the
 * connection; StopSnifferAsync releases it and then writes 0. Each mode write therefore goes
 * through the Modbus master outside the locked period. SendPacket and ReadPacket bypass the Modbus
 * master and use the communication object's raw write and read.
 */
using CommonMxCommunication.Communications;
using CommonMxCommunication.Converters;
using CommonMxCommunication.DeviceStructs;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using Configurer.CommonObjects.Exceptions;
using Modbus.Device;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.Configurer.Localization.Properties;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис мониторинга обмена данными между устройством и сервером.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract(IsReference = true)]
    public class SnifferService : ISnifferService, IDeviceService, ICommunicationRequiredService
    {
        #region Поля и свойства.

        /// <summary>
        /// Объект коммуникации с устройством.
        /// </summary>
        [DataMember]
        private MxDeviceCommunication _mxDeviceCommunication;

        /// <summary>
        /// Адрес регистра режима сниффера.
        /// </summary>
        [DataMember]
        private ushort _snifferModeAddress;

        /// <inheritdoc />
        public string Name => nameof(SnifferService);

        /// <inheritdoc />
        public MxDeviceCommunication Communication
        {
            get => _mxDeviceCommunication;
            set => _mxDeviceCommunication = value;
        }

        #endregion

        #region Конструктор.

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="mxDeviceCommunication">Объект коммуникации с устройством.</param>
        /// <param name="node">Нода шаблона.</param>
        public SnifferService(MxDeviceCommunication mxDeviceCommunication, Node node)
        {
            _mxDeviceCommunication = mxDeviceCommunication;
            // The address is fixed here; later changes to the node are not seen.
            _snifferModeAddress = GetRegister(node);
        }
        #endregion

        /// <summary>
        /// Получение значения внутреннего адреса в реестре.
        /// </summary>
        /// <param name="node">Нода шаблона.</param>
        private static ushort GetRegister(Node node)
        {
            // The first modificator whose header is InitData supplies the register; if its Value
            // is null, the address is 0.
            var regNum = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.InitData);
            // The raw value is decoded as an unsigned number of the modificator's size and then
            // narrowed with Convert.ToUInt16, which throws OverflowException above 65535.
            return regNum.Value == null
                ? (ushort)0 : Convert.ToUInt16(new UnsignedModbusConverter(regNum.Size).Convert(regNum.Value, false));
        }

        /// <inheritdoc/>
        public async Task StartSnifferAsync()
        {
            await SetSnifferConfigurationAsync(1);
            // The lock is taken only after the mode write succeeds; if the write throws, the
            // connection stays unlocked.
            await _mxDeviceCommunication.LockConnection();
        }

        /// <inheritdoc/>
        public async Task StopSnifferAsync()
        {
            // The release comes first, so if writing 0 then fails, the connection is already
            // unlocked while the mode register was not set to 0.
            _mxDeviceCommunication.ReleaseConnection();
            await SetSnifferConfigurationAsync(0);
        }

        public void ReleaseSnifferConnection() 
        {
            // Releases the lock without writing mode 0, which leaves the mode register as last
            // written.
            _mxDeviceCommunication.ReleaseConnection();
        }

        /// <summary>
        /// Установка конфигурации.
        /// </summary>
        /// <param name="mode">Режим сниффера.</param>
        private async Task SetSnifferConfigurationAsync(ushort mode)
        {
            try
            {
                try
                {
                    // The master is released in the finally even on failure; IOException from
                    // SetSnifferModeTask is logged below before it becomes DeviceOfflineException.
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    await SetSnifferModeTask(master, _mxDeviceCommunication.ModbusAddress, mode);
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
                JalmenexLogging.LogErrorMessage(typeof(SnifferService), nameof(SetSnifferConfigurationAsync), "", e.Message, "");
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
        }

        /// <summary>
        /// Установка режима сниффера.
        /// </summary>
        /// <param name="master">Объект мастер.</param>
        /// <param name="slaveAddress">Адрес устройства.</param>
        /// <param name="mode">Режим сниффера.</param>
        private async Task SetSnifferModeTask(ModbusMaster master, byte slaveAddress, ushort mode)
        {
            try
            {
                // The mode is written as a single register with a multiple-register write.
                await master.WriteMultipleRegistersAsync(slaveAddress, _snifferModeAddress, new ushort[] { mode });
            }
            catch (Exception)
            {
                // Any write failure becomes an IOException naming the mode field and the address,
                // which the caller logs and converts.
                throw new IOException(string.Format(Resources.UniversalGateway_WritingError, "mode", _snifferModeAddress));
            }
        }

        public async Task SendPacket(byte[] packet)
        {
            try
            {
                // Goes straight to the communication object, not through the Modbus master.
                await Communication.WriteDataAsync(packet);
            }
            catch (Exception ex)
            {
                // Send errors are written to the console and reach the caller.
                Console.WriteLine(ex);
                throw;
            }
        }

        public async Task<byte[]> ReadPacket(int count)
        {
            try
            {
                // Every exception, TimeoutException included, propagates unchanged.
                return await Communication.ReadDataAsync(count);
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
