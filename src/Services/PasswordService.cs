/*
 * Changes the device password over Modbus and keeps the password of the current session.
 * UpdatePassword first checks the supplied old password against CurrentSessionPassword. It then
 * encodes the new password in code page 1251, encrypts it with the old password and writes it to
 * the file at PasswordFileAddress. CurrentSessionPassword changes only after that write returns.
 * The shared Modbus master is released in a finally block, and connection or I/O failures reach
 * the caller as DeviceOfflineException.
 */
using CommonMxCommunication.Communications;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Services;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using CommonMxCommunication.Helpers;
using Modbus.Extensions.Enron;
using Jalmenex.Configurer.Localization.Properties;
using Configurer.CommonObjects.Exceptions;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис парольной защиты.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract(IsReference = true)]
    public class PasswordService : IPasswordService, IDeviceService, ICommunicationRequiredService
    {
        /// <summary>
        /// Объект коммуникации с устройством.
        /// </summary>
        [DataMember]
        private MxDeviceCommunication _mxDeviceCommunication;

        #region Поля и свойства.

        /// <summary>
        /// Адрес файла пароля.
        /// </summary>
        private const ushort PasswordFileAddress = 16;

        /// <summary>
        /// Таблица ASCII кода для пароля.
        /// </summary>
        private const int PasswordCodePage = 1251;

        /// <summary>
        /// Объект коммуникации с устройством.
        /// </summary>
        public MxDeviceCommunication Communication
        {
            get => _mxDeviceCommunication;
            set => _mxDeviceCommunication = value;
        }

        /// <inheritdoc />
        public string CurrentSessionPassword { get; set; } = string.Empty;
        #endregion

        #region Конструктор.

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="mxDeviceCommunication">Объект коммуникации с устройством.</param>
        public PasswordService(MxDeviceCommunication mxDeviceCommunication)
        {
            _mxDeviceCommunication = mxDeviceCommunication;
        }
        #endregion

        /// <inheritdoc />
        public async Task UpdatePassword(string newPassword, string oldPassword)
        {
            // The check is an exact, case-sensitive string comparison made before any device I/O;
            // on a mismatch the exception message is just the parameter name.
            if (oldPassword != CurrentSessionPassword)
            {
                throw new ArgumentException(nameof(oldPassword));
            }

            try
            {
                try
                {
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    // The old password is the encryption key for the new one, and PaddingMode.None
                    // is passed to CryptoHelper.
                    var data = CryptoHelper.Encrypt(Encoding.GetEncoding(PasswordCodePage).GetBytes(newPassword), oldPassword, PaddingMode.None);
                    await master.WriteCryptedFileAsync(_mxDeviceCommunication.ModbusAddress, PasswordFileAddress, data);
                    // Reached only when the write did not throw, so a failed write leaves the
                    // session password unchanged.
                    CurrentSessionPassword = newPassword;
                }
                catch (IOException e)
                {
                    // This wrapped IOException is caught again by the outer handler, so the caller
                    // receives a DeviceOfflineException whose inner exception carries this
                    // localized message.
                    throw new IOException(Resources.PasswordRecordingError, e);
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

        /// <inheritdoc/>
        public System.Security.SecureString CurrentSessionPasswordSecured { get; set; }

        public int MaxPasswordLength => 64;

        public string Name => nameof(PasswordService);

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The session password is not restored from serialized data; it is reset to
            // string.Empty after deserialization.
            CurrentSessionPassword = string.Empty;
        }
    }
}
