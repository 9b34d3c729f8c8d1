/*
 * Reads a device's configuration over Modbus from the given master and slave address and turns it
 * into a Device. ReadConfigurationAsync drives the sequence: read the identification parameters,
 * copy them onto the communication object, generate the protocol device tree, attach services and
 * node options chosen by protocol version, build the Device, and read parameter values only when
 * the locale check passes. Problems reach the caller as AdditionalStatus entries and log records
 * rather than exceptions; only cancellation escapes. The timeouts come from application settings,
 * with a 1500 ms fallback.
 */
using CommonMxCommunication.ApplicationLayer.BoundaryDataObjects;
using CommonMxCommunication.ApplicationLayer.Services;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Converters;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Factories;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.InfrastructureLayer.Details.Services;
using CommonMxCommunication.Services;
using CommonMxCommunication.Validators;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.ProjectClasses;
using Modbus.Device;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.Configurer.Localization.Properties;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Services = Configurer.CommonObjects.Services;
using Strategies = CommonMxCommunication.Strategies;
using System.Diagnostics;
using BrandProperties = Jalmenex.Configurer.Brand.Properties;
using CommonMxCommunication.Properties;
using System.IO;

namespace CommonMxCommunication
{
    /// <summary>
    /// Считывает конфигурацию по протоколу ModbusTcp, которая не записанна в бутлоадре
    /// </summary>
    public class DeviceModbusConnection
    {
        /// <summary> 
        /// Интерфейс по которому работает девайс
        /// </summary>
        private readonly ModbusMaster _master;
        /// <summary>
        /// Modbus unit address sent with each request; the constructor hands this same value to
        /// every helper service, so they all talk to one device.
        /// </summary>
        private readonly byte _slaveAddress;
  
        private readonly ReadDeviceParametersService _readDeviceParametersService;
        private readonly GenerateAutoDetectionProtocolDeviceService _generateAutoDetectionProtocolDeviceService;
        private readonly CheckLocaleService _checkLocaleService;

        /// <summary>
        /// Falls back to 1500 when the setting is null or empty; any other text goes through
        /// int.Parse, so a non-numeric setting throws FormatException each time the property is
        /// read.
        /// </summary>
        public static int ModbusReadTimeout => string.IsNullOrEmpty(Settings.Default.AutoDetectionProtocolReadWriteTimeout) ? 1500 : int.Parse(Settings.Default.AutoDetectionProtocolReadWriteTimeout);

        /// <summary>
        /// Reads the same setting as ModbusReadTimeout, so the two properties always return the
        /// same value.
        /// </summary>
        public static int ModbusWriteTimeout => string.IsNullOrEmpty(Settings.Default.AutoDetectionProtocolReadWriteTimeout) ? 1500 : int.Parse(Settings.Default.AutoDetectionProtocolReadWriteTimeout);

        /// <summary>
        /// Static, mutable and shared by all instances; it gathers the converter, validator and
        /// service types, plus Dictionary&lt;int, string&gt;, in one list.
        /// </summary>
        public static List<Type> KnownTypes = new List<Type>
        {
            //конвертеры данных
            typeof(DateTimeConveter),
            typeof(DateConveter),
            typeof(EnumConverter),
            typeof(FixPointConverter),
            typeof(FloatModbusConveter),
            typeof(DecimalWithErrorCodeConveter<FloatModbusConveter>),
            typeof(SignedModbusConverter),
            typeof(StreamConveter),
            typeof(StringConverter),
            typeof(TimeConverter),
            typeof(UnsignedModbusConverter),
            typeof(ParameterCommunication),
            //валидаторы
            typeof(StringValidator),
            typeof(BaseSimpleTypeConverter),
            typeof(IpAddressConverter),
            //сервисы
            typeof(TimeService),
            typeof(UniversalGatewayService),
            typeof(SnifferService),
            typeof(ArchiveService),
            typeof(PasswordService),
            typeof(InfoService),
            typeof(ProtocolInfoService),
            typeof(FirmwareUpdateService),
            typeof(ReadWriteService),
            typeof(CalibrationService),
            typeof(RebootService),
            typeof(FirmwareAutoUpdateService),
            typeof(DeviceInfoContainerService),
            typeof(Dictionary<int, string>)
        };

        public DeviceModbusConnection(ModbusMaster master, byte slaveAddress)
        {
            _master = master;
            _slaveAddress = slaveAddress;

            // One register reader serves both the device-info and the algorithm parameter readers,
            // so both read through the same master and slave address.
            var readRegisterService = new ReadRegisterService(_master, _slaveAddress);
            _readDeviceParametersService = new ReadDeviceParametersService(new ReadDeviceInfoParametersService(readRegisterService), new ReadAlgorithmParametersService(readRegisterService));
            _generateAutoDetectionProtocolDeviceService = new GenerateAutoDetectionProtocolDeviceService(_master, _slaveAddress);
            _checkLocaleService = new CheckLocaleService();
        }

        public async Task<Device> ReadConfigurationAsync(MxDeviceCommunication communication, string password, List<AdditionalStatus> additionalStatuses, CancellationToken cancellationToken)
        {
            var thisType = GetType();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Paired with the call in the finally block; the boolean argument marks start (true)
            // versus finish (false).
            JalmenexLogging.LogMethodStartingFinished(thisType, nameof(ReadConfigurationAsync), "", true);
            // Stays null if reading the identification parameters fails, so the caller can receive
            // null together with a Fail status.
            Device device = null;
            try
            {
                var deviceParametersData = await _readDeviceParametersService.ReadParametersAsync();
                SetCommunicationParameters(communication, deviceParametersData);

                // The algorithm name wins when present; for example, AlgorithmName null and
                // DeviceName "X" gives "X".
                var deviceName = !string.IsNullOrEmpty(deviceParametersData.AlgorithmName) ? deviceParametersData.AlgorithmName : deviceParametersData.DeviceName;
                // Placeholder without the protocol tree; if a later step throws a handled
                // exception, this object rather than null is what gets returned.
                device = new Device(null, communication, deviceName, additionalStatuses);

                // Uses the device name chosen above and the protocol version read from the device;
                // the password is passed on only here and to ConstructDevice.
                var mxDevice = await ConstructMxProtocolDevice(deviceName, deviceParametersData.ProtocolVersion, password, additionalStatuses, cancellationToken);

                // Both analysis steps run on mxDevice and communication before ConstructDevice
                // receives them.
                AddAvailableServices(deviceParametersData.ProtocolVersion, mxDevice, communication, additionalStatuses);
                AddAvailableNodeOptions(deviceParametersData.ProtocolVersion, mxDevice, additionalStatuses);

                device = ConstructDevice(mxDevice, communication, password, additionalStatuses);

                // Parameter values are read from the device only when the locale check returns
                // true; otherwise the built device is returned without them.
                if (_checkLocaleService.CheckLocales(device, additionalStatuses))
                {
                    await ReadFromConstructedDevice(device, additionalStatuses);
                }
            }
            catch (VersionException ex)
            {
                JalmenexLogging.LogErrorException(thisType, nameof(ReadConfigurationAsync), ex.Message, ex);
                // An unsupported protocol version becomes a Fail status that names the application
                // title; the exception's additional message goes only to the log.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Fail,
                    string.Format(Resources.ConfigurationProtocol_AdditionalInfoProtocolVersionNotSupported, BrandProperties.Resources.AppTitleMessage)));
                if (!string.IsNullOrEmpty(ex.AdditionalMessage))
                    JalmenexLogging.LogErrorMessage(thisType, nameof(ReadConfigurationAsync), string.Empty, ex.AdditionalMessage);
            }
            catch (CryptographicException)
            {
                JalmenexLogging.LogInfoMessage(thisType, nameof(ReadConfigurationAsync), "", "password");
                // A cryptographic failure is reported as a NotFail status asking for a password,
                // not as an error.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.NotFail, Resources.ConfigurationProtocol_AdditionalInfoPasswordRequired));
            }
            catch (TreeConstructingException ex)
            {
                // Tree-building errors are only logged, with the device address and offset, and
                // conversion errors below likewise; neither adds a status, so the caller sees no
                // entry for them.
                JalmenexLogging.LogErrorMessage(thisType, nameof(ReadConfigurationAsync), communication.Address, ex.Message + ex.Offset);
                if (ex.InnerException != null)
                    JalmenexLogging.LogErrorMessage(thisType, nameof(ReadConfigurationAsync), "", ex.InnerException.Message + ex.Offset);
            }
            catch (ConvertingToConfigFormatException ex)
            {
                JalmenexLogging.LogErrorMessage(thisType, nameof(ReadConfigurationAsync), communication.Address, ex.Message);
            }
            catch (IOException ex)
            {
                JalmenexLogging.LogErrorException(thisType, nameof(ReadConfigurationAsync), ex.Message, ex);
                // I/O errors and InvalidOperationException both map to the device-disconnected
                // Fail status.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Fail, Resources.ConfigurationProtocol_DeviceDisconnectedError));
            }
            catch (InvalidOperationException ex)
            {
                JalmenexLogging.LogErrorException(thisType, nameof(ReadConfigurationAsync), ex.Message, ex);
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Fail, Resources.ConfigurationProtocol_DeviceDisconnectedError));
            }
            catch (ArgumentException ex)
            {
                JalmenexLogging.LogErrorMessage(thisType, nameof(ReadConfigurationAsync), communication.Address, ex.Message);
                // ArgumentException and its subclasses become an invalid-argument Fail status.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Fail, Resources.ConfigurationProtocol_InvalidArgument));
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Any other exception becomes an unknown-error Fail status; the filter lets
                // OperationCanceledException and its subclasses, such as TaskCanceledException,
                // propagate to the caller.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Fail, Resources.UnknownError));
                JalmenexLogging.LogErrorException(thisType, nameof(ReadConfigurationAsync), Resources.UnknownError, ex);
            }
            finally
            {
                // Runs on every exit, including cancellation, so the start/finish log entries and
                // the elapsed time are always recorded.
                JalmenexLogging.LogMethodStartingFinished(thisType, nameof(ReadConfigurationAsync), "", false);
                sw.Stop();
                JalmenexLogging.LogElapsedTime(thisType, nameof(ReadConfigurationAsync), sw.Elapsed);
            }

            return device;
        }

        private static void SetCommunicationParameters(MxDeviceCommunication communication, DeviceParametersData deviceParametersData)
        {
            // Each field is normalised so that a null value becomes string.Empty.
            communication.AlgorithmGroup = !string.IsNullOrEmpty(deviceParametersData.AlgorithmGroup) ? deviceParametersData.AlgorithmGroup : string.Empty;

            communication.AlgorithmNumber = !string.IsNullOrEmpty(deviceParametersData.AlgorithmNumber) ? deviceParametersData.AlgorithmNumber : string.Empty;

            communication.Version = !string.IsNullOrEmpty(deviceParametersData.AlgorithmVersion) ? deviceParametersData.AlgorithmVersion : string.Empty;

            communication.DeviceInnerName = !string.IsNullOrEmpty(deviceParametersData.DeviceName) ? deviceParametersData.DeviceName : string.Empty;

            communication.ProtocolVersion = !string.IsNullOrEmpty(deviceParametersData.ProtocolVersion) ? deviceParametersData.ProtocolVersion : string.Empty;

            // Firmware version replaces the algorithm version when the latter is null or empty;
            // for example, AlgorithmVersion "" and FirmwareVersion "2.1" give Version "2.1".
            if (string.IsNullOrEmpty(deviceParametersData.AlgorithmVersion))
                communication.Version = !string.IsNullOrEmpty(deviceParametersData.FirmwareVersion) ? deviceParametersData.FirmwareVersion : string.Empty;

            // An empty factory number leaves any existing DeviceNumber untouched instead of
            // clearing it.
            if (!string.IsNullOrEmpty(deviceParametersData.FactoryNumber))
                communication.DeviceNumber = deviceParametersData.FactoryNumber;
        }

        private async Task<MxProtocolDevice> ConstructMxProtocolDevice(string deviceName, string protocolVersion, string password,
            List<AdditionalStatus> additionalStatuses, CancellationToken cancellationToken)
        {
            return await _generateAutoDetectionProtocolDeviceService.GenerateDeviceAsync(deviceName, protocolVersion, password, additionalStatuses, cancellationToken);
        }

        private static void AddAvailableServices(string protocolVersion, MxProtocolDevice mxDevice, MxDeviceCommunication communication, List<AdditionalStatus> additionalStatuses)
        {
            // The analyst implementation is picked by the protocol version read from the device.
            var deviceFunctionAnalyst = AnalystsFactory.GetDeviceFunctionAnalyst(protocolVersion);
            deviceFunctionAnalyst.ServiceAnalysys(mxDevice, communication, additionalStatuses);
        }

        private static void AddAvailableNodeOptions(string protocolVersion, MxProtocolDevice mxDevice, List<AdditionalStatus> additionalStatuses)
        {
            var optionAnalyst = AnalystsFactory.GetTreeOptionAnalist(protocolVersion);
            // Options are applied node by node over the flattened tree, so nested nodes get the
            // same treatment as top-level ones.
            foreach (var node in mxDevice.AllNodesFlatten)
            {
                optionAnalyst.SetNodeOptions(node, additionalStatuses);
            }
        }

        private static Device ConstructDevice(MxProtocolDevice mxDevice, IDeviceCommunication communication, string password, List<AdditionalStatus> additionalStatuses)
        {
            var constructor = new DeviceConstructor();
            return constructor.ConstructDevice(mxDevice, communication, additionalStatuses, password);
        }

        private async Task ReadFromConstructedDevice(Device device, List<AdditionalStatus> additionalStatuses)
        {
            // Reads values into all parameters of the constructed device over the same master and
            // slave address.
            var isParametersRead = await DeviceConstructor.ReadParametersValue(device.AllDeviceParameters, _master, _slaveAddress);

            // A failed read is only a Warning; the device is still returned to the caller.
            if (!isParametersRead)
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Warning,
                    string.Format(Resources.ConfigurationProtocol_AdditionalInfoNoEeprom, BrandProperties.Resources.AppTitleMessage)));
        }
    }
}
