/*
 * Reads the algorithm name, group, number and version from fixed device registers through the
 * injected IReadRegisterService. Each public method wraps its read in ReadParameterValueAsync,
 * which logs a Modbus SlaveException and returns an empty string in its place. Callers therefore
 * get "" for a read the device rejects. The group, number and version are read one after another
 * and packed into AlgorithmParametersData.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonMxCommunication.ApplicationLayer.BoundaryDataObjects;
using CommonMxCommunication.ApplicationLayer.Interfaces;
using Modbus;
using Jalmenex.Common.Tools.Logging;

namespace CommonMxCommunication.ApplicationLayer.Services
{
    using Properties = Jalmenex.Configurer.Localization.Properties;
    /// <summary>
    /// Чтения данных об алгоритме
    /// </summary>
    public sealed class ReadAlgorithmParametersService : IReadAlgorithmParametersService
    {
        // Параметры алгоритма
        private const int AlgorithmNameRegistry = 0xF050;    // Название
        /// <summary>
        /// Group, number and version lie 4 apart (0xF060, 0xF064, 0xF068), the same as the length
        /// each of them is read with.
        /// </summary>
        private const int AlgorithmGroupRegistry = 0xF060;   // Группа
        private const int AlgorithmNumberRegistry = 0xF064;  // Номер
        private const int AlgorithmVersionRegistry = 0xF068; // Версия

        // Размер полубайта
        private const int HalfByteLength = 4;
        /// <summary>
        /// Length used for the name read. It equals the gap between 0xF050 and the group register
        /// at 0xF060.
        /// </summary>
        private const int WordLength = 16;

        // Параметры для чтения
        private static readonly Dictionary<int, string> DeviceParameters = new Dictionary<int, string>
        {
            {AlgorithmNameRegistry, Properties.Resources.AlgorithmName},
            {AlgorithmGroupRegistry, Properties.Resources.AlgorithmGroup},
            {AlgorithmNumberRegistry, Properties.Resources.AlgorithmNumber},
            {AlgorithmVersionRegistry, Properties.Resources.AlgorithmVersion}
        };

        /// <summary>
        /// The only path to the device. It is set once in the constructor and is never null
        /// afterwards.
        /// </summary>
        private readonly IReadRegisterService _readRegisterService;

        /// <summary>
        /// Конструктор объекта чтения данных об алгоритме
        /// </summary>
        /// <param name="readRegisterService">Дисклоченый класс, обеспечивающий взаимоействие с клиентом Modbus</param>
        /// <exception cref="ArgumentNullException">При попытке сконструировать объект с пустым параметром</exception>
        public ReadAlgorithmParametersService(IReadRegisterService readRegisterService)
        {
            _readRegisterService = readRegisterService ?? throw new ArgumentNullException(nameof(readRegisterService));
        }

        /// <summary>
        /// Название алгоритма
        /// </summary>
        public async Task<string> ReadAlgorithmNameAsync()
        {
            // The name is read with length 16, while the other three values are read with length
            // 4.
            return await ReadParameterValueAsync(AlgorithmNameRegistry,
                                                 () => _readRegisterService.ReadAsync(AlgorithmNameRegistry,
                                                     WordLength));
        }

        /// <summary>
        /// Данные об алгоритме(группа, номер, версия)
        /// </summary>
        public async Task<AlgorithmParametersData> ReadAdditionalAlgorithmParametersAsync()
        {
            // The reads run strictly in sequence, and each one falls back to "" on its own. The
            // result can therefore mix real values with empty strings.
            string algorithmGroup = await ReadParameterValueAsync(AlgorithmGroupRegistry,
                                                                  () => _readRegisterService.ReadAsync(
                                                                      AlgorithmGroupRegistry, HalfByteLength));
            string algorithmNumber = await ReadParameterValueAsync(AlgorithmNumberRegistry,
                                                                   () => _readRegisterService.ReadAsync(
                                                                       AlgorithmNumberRegistry, HalfByteLength));

            string algorithmVersion = await ReadParameterValueAsync(AlgorithmVersionRegistry,
                                                                    () => _readRegisterService.ReadAsync(
                                                                        AlgorithmVersionRegistry, HalfByteLength));

            return new AlgorithmParametersData(algorithmGroup, algorithmNumber, algorithmVersion);
        }

        // Читает данные с устройства по Modbus-регистру
        private static async Task<string> ReadParameterValueAsync(ushort registerAddress,
                                                                  Func<Task<string>> readParameterFunction)
        {
            // Only SlaveException and its subtypes are caught, and any other exception reaches the
            // caller unchanged.
            try
            {
                return await readParameterFunction.Invoke();
            }
            catch (SlaveException)
            {
                // registerAddress is also the key into DeviceParameters, so callers must pass one
                // of its four addresses. The register is logged in decimal, for example 0xF050 as
                // "61520".
                JalmenexLogging.LogErrorMessage(typeof(ReadAlgorithmParametersService),
                                            nameof(ReadParameterValueAsync),
                                            registerAddress.ToString(),
                                            $"{Properties.Resources.DeviceParametersReadingError}{DeviceParameters[registerAddress]}",
                                            "");
                // An empty string is the failure signal that ReadDeviceParametersService tests
                // with IsNullOrEmpty.
                return string.Empty;
            }
        }
    }
}
