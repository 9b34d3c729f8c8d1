/*
 * Reads a program image from a Modbus slave as a file record and builds an MxProtocolDevice from
 * it through DeviceSerializer. The record at the current-program address is tried first. A slave
 * error, timeout or tree-construction failure there, or a null result, falls back to the
 * default-program address. Problems are reported through log messages and through AdditionalStatus
 * entries added to the caller's list, which DeviceSerializer also receives.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using Configurer.CommonObjects.DeviceInfoClasses;
using Modbus;
using Modbus.Device;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.Configurer.Localization.Properties;
using BrandResources = Jalmenex.Configurer.Brand.Properties.Resources;

namespace CommonMxCommunication.InfrastructureLayer.Details.Services
{
    internal sealed class GenerateAutoDetectionProtocolDeviceService
    {
        /// <summary>
        /// These are the file-record addresses, tried in this order by GenerateDeviceAsync.
        /// </summary>
        private const ushort CurrentPrgAddress = 65520;
        private const ushort DefaultPrgAddress = 65504;
        private readonly IModbusMaster _master;
        private readonly byte _slaveAddress;

        public GenerateAutoDetectionProtocolDeviceService(IModbusMaster master, byte slaveAddress)
        {
            _master = master ?? throw new ArgumentNullException(nameof(master));
            _slaveAddress = slaveAddress;
        }

        public async Task<MxProtocolDevice> GenerateDeviceAsync(string deviceName, string deviceProtocolVer, string password, List<AdditionalStatus> additionalStatuses, CancellationToken cancellationToken)
        {
            // Exceptions other than the three caught on the current path, such as
            // CryptographicException, propagate without the default address being tried.
            return await GenerateFromCurrentPrgFileAsync(deviceName, deviceProtocolVer, password, additionalStatuses, cancellationToken)
                 ?? await GenerateFromDefaultPrgFileAsync(deviceName, deviceProtocolVer, password, additionalStatuses, cancellationToken);
        }

        private async Task<MxProtocolDevice> GenerateFromCurrentPrgFileAsync(string deviceName, string deviceProtocolVer, string password, List<AdditionalStatus> additionalStatuses, CancellationToken cancellationToken)
        {
            var thisType = GetType();
            try
            {
                var deviceSerializer = new DeviceSerializer(await _master.ReadFileRecordAsync(_slaveAddress, CurrentPrgAddress, cancellationToken), deviceName, deviceProtocolVer, additionalStatuses);
                // The record bytes, device name, protocol version and status list go to
                // DeviceSerializer, which decodes the configuration with the password.
                return deviceSerializer.ReadConfiguration(password);
            }
            catch (SlaveException)
            {
                // Slave errors and timeouts are only logged. Returning null lets the default
                // address be tried.
                JalmenexLogging.LogInfoMessage(thisType, nameof(GenerateFromCurrentPrgFileAsync), string.Empty, Resources.ConfigurationProtocol_LogCurrentPrgDownloadError);
                return null;
            }
            catch (TimeoutException)
            {
                JalmenexLogging.LogInfoMessage(thisType, nameof(GenerateFromCurrentPrgFileAsync), string.Empty, Resources.ConfigurationProtocol_LogCurrentPrgDownloadError);
                return null;
            }
            catch (TreeConstructingException)
            {
                JalmenexLogging.LogInfoMessage(thisType, nameof(GenerateFromCurrentPrgFileAsync), string.Empty, Resources.ConfigurationProtocol_LogConfigurationTreeConstructionError);
                // A configuration tree that cannot be built also adds an info status for the
                // caller before falling back.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Info, Resources.ConfigurationProtocol_AdditionalInfoNoCurrentPrg));
                return null;
            }
        }

        private async Task<MxProtocolDevice> GenerateFromDefaultPrgFileAsync(string deviceName, string deviceProtocolVer, string password, List<AdditionalStatus> additionalStatuses, CancellationToken cancellationToken)
        {
            var thisType = GetType();
            try
            {
                var deviceSerializer = new DeviceSerializer(await _master.ReadFileRecordAsync(_slaveAddress, DefaultPrgAddress, cancellationToken), deviceName, deviceProtocolVer, additionalStatuses);
                return deviceSerializer.ReadConfiguration(password);
            }
            catch (SlaveException)
            {
                // A slave error here ends the attempt with null, so GenerateDeviceAsync returns
                // null instead of throwing.
                JalmenexLogging.LogInfoMessage(thisType, nameof(GenerateFromDefaultPrgFileAsync), string.Empty, Resources.ConfigurationProtocol_LogDefaultPrgDownloadError);
                return null;
            }
            catch (CryptographicException)
            {
                // Password failures are logged and rethrown, with no status added.
                JalmenexLogging.LogInfoMessage(thisType, nameof(GenerateFromDefaultPrgFileAsync), string.Empty, Resources.ConfigurationProtocol_LogDefaultPrgPasswordError);
                throw;
            }
            catch (VersionException)
            {
                // Version errors pass through unchanged and skip the catch-all below, which would
                // add a warning.
                throw;
            }
            catch (Exception)
            {
                // Every other failure, including a timeout on this address, adds a warning naming
                // the application and is rethrown.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Warning, string.Format(Resources.ConfigurationProtocol_AdditionalInfoNoProgramOnDevice, BrandResources.AppTitleMessage)));
                throw;
            }
        }
    }
}
