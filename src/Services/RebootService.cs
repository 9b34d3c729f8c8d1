/*
 * Reboots the device by writing a fixed ASCII text, encrypted with the session password, to the
 * file at RebootAddress over Modbus. Reboot borrows the shared Modbus master and raises its read
 * and write timeouts to 15000 ms. It then lets WriteRebootMessage do the write and releases the
 * master in a finally block. WriteRebootMessage turns any failure into an IOException. Reboot logs
 * that exception and, like an InvalidOperationException, rethrows it as DeviceOfflineException
 * with the device address.
 */
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Services;
using System;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Modbus.Device;
using CommonMxCommunication.Helpers;
using Modbus.Extensions.Enron;
using System.Runtime.Serialization;
using CommonMxCommunication.Communications;
using System.Threading;
using Configurer.CommonObjects.Exceptions;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис перезагрузки устройства.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract(IsReference = true)]
    public class RebootService : IRebootService, IDeviceService, ICommunicationRequiredService
    {
        #region Поля и свойства.

        /// <summary>
        /// Адрес файла проверки записью на нём строки "I will restart the device now!".
        /// </summary>
        private const ushort RebootAddress = 0xDEAD;

        /// <summary>
        /// Проверочная строка перезагрузки "I will restart the device now!".
        /// </summary>
        private const string RebootString = "I will restart the device now!";

        /// <summary>
        /// Таймаут коммуникации.
        /// </summary>
        private const int Timeout = 15 * 1000;

        /// <summary>
        /// Объект коммуникации с устройством.
        /// </summary>
        [DataMember]
        private MxDeviceCommunication _mxDeviceCommunication;

        /// <inheritdoc />
        public MxDeviceCommunication Communication
        {
            get => _mxDeviceCommunication;
            set => _mxDeviceCommunication = value;
        }

        /// <inheritdoc />
        public string Name => nameof(RebootService);
        #endregion

        #region Конструктор.

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="mxDeviceCommunication">Объект коммуникации с устройством.</param>
        public RebootService(MxDeviceCommunication mxDeviceCommunication)
        {
            _mxDeviceCommunication = mxDeviceCommunication;
        }

        #endregion

        /// <inheritdoc />
        public async Task Reboot(IDeviceCommunication deviceCommunication)
        {
            try
            {
                try
                {
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    // The timeouts are set on the master's transport after it is obtained and
                    // before the write, so reads and writes in this exchange may each take up to
                    // 15000 ms.
                    master.Transport.ReadTimeout = Timeout;
                    master.Transport.WriteTimeout = Timeout;
                    await WriteRebootMessage(master, _mxDeviceCommunication.ModbusAddress);
                }
                finally
                {
                    // The release runs even when getting the master, setting the timeouts or
                    // writing fails.
                    _mxDeviceCommunication.ReleaseModbusMaster();
                }
            }
            catch (InvalidOperationException e)
            {
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
            catch (IOException e)
            {
                // Only this I/O path is logged before conversion; InvalidOperationException is
                // converted without logging.
                Jalmenex.Common.Tools.Logging.JalmenexLogging.LogErrorMessage(typeof(UniversalGatewayService), nameof(Reboot), string.Empty, e.Message, "");
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
        }

        /// <summary>
        /// Приём и проверка строки перезагрузки.
        /// </summary>
        /// <param name="master">Объект мастер.</param>
        /// <param name="slaveAddress">Адрес устройства.</param>
        private async Task WriteRebootMessage(ModbusMaster master, byte slaveAddress)
        {
            try
            {
                // The plaintext is the ASCII bytes of RebootString, encrypted with the
                // communication's password and PaddingMode.None.
                var rebootMessage = CryptoHelper.Encrypt(
                    Encoding.ASCII.GetBytes(RebootString),
                    _mxDeviceCommunication.Password,
                    PaddingMode.None);
                await master.WriteCryptedFileAsync(slaveAddress, RebootAddress, rebootMessage);
            }
            catch (Exception)
            {
                // Any exception, including one from encryption, becomes an IOException with a
                // localized message, so Reboot's IOException handler deals with it.
                throw new IOException(Resources.Reboot_WritingError);
            }
        }
    }
}
