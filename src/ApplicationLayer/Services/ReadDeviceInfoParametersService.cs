/*
 * Reads the device name, firmware version, factory number and protocol version, each with length
 * 16, from fixed registers through the injected IReadRegisterService. Each public method performs
 * a fresh read with no caching. ReadParameterValueAsync logs any failure under the parameter's
 * display name and then rethrows it, so a failed read reaches the caller rather than yielding a
 * default value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonMxCommunication.ApplicationLayer.Interfaces;
using Jalmenex.Common.Tools.Logging;

namespace CommonMxCommunication.ApplicationLayer.Services
{
    using Properties = Jalmenex.Configurer.Localization.Properties;
    /// <summary>
    /// Чтение параметров устройства
    /// </summary>
    public class ReadDeviceInfoParametersService : IReadDeviceInfoParametersService
    {
        // Параметры устройства
        private const int DeviceNameRegistry = 0xF000;        // Тип устройства
        private const int DeviceFirmwareVerRegistry = 0xF010; // Версия ПО
        /// <summary>
        /// The factory number sits at 0xF084, outside the 16-step spacing of the other three
        /// registers (0xF000, 0xF010, 0xF030).
        /// </summary>
        private const int DeviceFactoryNumberRegistry = 0xF084; // Заводской номер
        private const int DeviceProtocolVerRegistry = 0xF030; // Версия протокола
        /// <summary>
        /// The same length is used for all four reads.
        /// </summary>
        private const int WordLength = 16;

        // Параметры для чтения
        private static readonly Dictionary<int, string> DeviceParameters = new Dictionary<int, string>
        {
            {DeviceNameRegistry, Properties.Resources.DeviceNameInfo},
            {DeviceFirmwareVerRegistry, Properties.Resources.FirmwareVersion},
            {DeviceFactoryNumberRegistry, Properties.Resources.SerialNumberInfo},
            {DeviceProtocolVerRegistry, Properties.Resources.ProtocolVersion}
        };

        /// <summary>
        /// Set once in the constructor and never null afterwards.
        /// </summary>
        private readonly IReadRegisterService _readRegisterService;

        /// <summary>
        /// Инициализирует новый экземпляр класса ReadDeviceInfoParametersService с указанными зависимостями
        /// </summary>
        /// <param name="readRegisterService">Зависимость для чтения регистров</param>
        /// <exception cref="ArgumentNullException">Зависимость для чтения регистров не может быть null</exception>
        public ReadDeviceInfoParametersService(IReadRegisterService readRegisterService)
        {
            // A null dependency fails at construction rather than at the first read.
            _readRegisterService = readRegisterService ?? throw new ArgumentNullException(nameof(readRegisterService));
        }

        public async Task<string> ReadDeviceNameAsync()
        {
            return await ReadParameterValueAsync(DeviceNameRegistry,
                                                 () => _readRegisterService.ReadAsync(DeviceNameRegistry, WordLength));
        }

        public async Task<string> ReadFirmwareVersionAsync()
        {
            return await ReadParameterValueAsync(DeviceFirmwareVerRegistry,
                                                 () => _readRegisterService.ReadAsync(DeviceFirmwareVerRegistry,
                                                     WordLength));
        }

        public async Task<string> ReadFactoryNumberAsync()
        {
            return await ReadParameterValueAsync(DeviceFactoryNumberRegistry,
                                                 () => _readRegisterService.ReadAsync(DeviceFactoryNumberRegistry,
                                                     WordLength));
        }

        public async Task<string> ReadProtocolVersionAsync()
        {
            return await ReadParameterValueAsync(DeviceProtocolVerRegistry,
                                                 () => _readRegisterService.ReadAsync(DeviceProtocolVerRegistry,
                                                     WordLength));
        }

        /// <summary>
        /// registerAddress must be a key of DeviceParameters so that the log line can name the
        /// parameter.
        /// </summary>
        private static async Task<string> ReadParameterValueAsync(ushort registerAddress,
                                                                  Func<Task<string>> readParameterFunction)
        {
            // Catches every exception type, including Modbus slave errors.
            try
            {
                return await readParameterFunction.Invoke();
            }
            catch (Exception)
            {
                // The register is logged in decimal, for example 0xF084 as "61572".
                JalmenexLogging.LogErrorMessage(typeof(ReadDeviceInfoParametersService),
                                            nameof(ReadParameterValueAsync),
                                            registerAddress.ToString(),
                                            $"{Properties.Resources.DeviceParametersReadingError}{DeviceParameters[registerAddress]}",
                                            "");
                // Rethrows the same exception object with its original stack trace after logging.
                throw;
            }
        }
    }
}
