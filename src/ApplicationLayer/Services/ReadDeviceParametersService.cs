/*
 * Collects device and algorithm data into one DeviceParametersData by combining the two reader
 * services. ReadParametersAsync reads strictly in sequence: the algorithm name, the device name,
 * the additional algorithm parameters, the firmware version only when needed, then the factory
 * number and the protocol version. The algorithm readers in this document turn device rejections
 * into "", while the device-info reader rethrows failures, so a failed device-info read aborts the
 * whole call.
 */
using System;
using System.Threading.Tasks;
using CommonMxCommunication.ApplicationLayer.BoundaryDataObjects;
using CommonMxCommunication.ApplicationLayer.Interfaces;
using Configurer.CommonObjects.Firmware;

namespace CommonMxCommunication.ApplicationLayer.Services
{
    /// <summary>
    /// Сервис чтения данных из устройства для формирования метаданных
    /// </summary>
    public sealed class ReadDeviceParametersService
    {
        private readonly IReadDeviceInfoParametersService _readDeviceInfoParametersService;
        private readonly IReadAlgorithmParametersService _readAlgorithmParametersService;

        /// <summary>
        /// Конструктор объекта чтения информации из устройства
        /// </summary>
        /// <param name="readDeviceInfoParametersService">Объект чтения информации об устройстве</param>
        /// <param name="readAlgorithmParametersService">Объект чтения информации об алгоритме</param>
        /// <exception cref="ArgumentNullException">При попытке сконструировать объект с пустыми параметрами</exception>
        public ReadDeviceParametersService(IReadDeviceInfoParametersService readDeviceInfoParametersService,
                                           IReadAlgorithmParametersService readAlgorithmParametersService)
        {
            _readDeviceInfoParametersService = readDeviceInfoParametersService ??
                                               throw new ArgumentNullException(nameof(readDeviceInfoParametersService));
            _readAlgorithmParametersService = readAlgorithmParametersService ??
                                              throw new ArgumentNullException(nameof(readAlgorithmParametersService));
        }

        /// <summary>
        /// Чтение информации об устройстве
        /// </summary>
        public async Task<DeviceParametersData> ReadParametersAsync()
        {
            // Every read is awaited before the next one starts, so at most one request is
            // outstanding at a time.
            string algorithmName = await _readAlgorithmParametersService.ReadAlgorithmNameAsync();
            string deviceName = await _readDeviceInfoParametersService.ReadDeviceNameAsync();

            var algorithmParameters = await _readAlgorithmParametersService.ReadAdditionalAlgorithmParametersAsync();

            string version;
            // IsNullOrEmpty is checked first so that Version.Parse never sees an empty string.
            // Non-empty text that Version.Parse cannot read, such as "1" with no dot, throws out
            // of this method. The firmware is read when the algorithm version is empty or when
            // IsCurrentVersionEqualOrHigher reports true against 0.0.
            if (string.IsNullOrEmpty(algorithmParameters.AlgorithmVersion)
                || VersionChecker.IsCurrentVersionEqualOrHigher(Version.Parse(algorithmParameters.AlgorithmVersion),
                    Version.Parse("0.0")))
            {
                version = await _readDeviceInfoParametersService.ReadFirmwareVersionAsync();
            }
            else
            {
                // Otherwise the algorithm version itself fills the firmware-version slot.
                version = algorithmParameters.AlgorithmVersion;
            }

            string factoryNumber = await _readDeviceInfoParametersService.ReadFactoryNumberAsync();
            string protocolVersion = await _readDeviceInfoParametersService.ReadProtocolVersionAsync();

            // An empty algorithm version is replaced by the chosen version. For example,
            // AlgorithmVersion "" with firmware "2.1" sets both FirmwareVersion and
            // AlgorithmVersion to "2.1".
            return new DeviceParametersData(deviceName, version, factoryNumber, protocolVersion,
                                            algorithmName, algorithmParameters.AlgorithmGroup,
                                            algorithmParameters.AlgorithmNumber,
                                            string.IsNullOrEmpty(algorithmParameters.AlgorithmVersion)
                                                ? version
                                                : algorithmParameters.AlgorithmVersion);
        }
    }
}
