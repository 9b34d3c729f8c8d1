/*
 * Base class for a device reached over Modbus. It keeps the connection's identity (address,
 * version, algorithm data, factory number) and a set of device services keyed by interface name.
 * It also decides whether the device now answering at the address is the one stored in
 * CurrentDevice: it reads the device's info and algorithm registers, records an identity hash, and
 * if needed reads the whole configuration and compares it. Shared helpers read, update and write
 * parameters register by register and sort them into successes and failures for a ReadWriteResult.
 * Subclasses supply the transport: a Modbus master from GetModbusMaster, released through
 * ReleaseModbusMaster, plus raw byte I/O and a copy of themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;
using System.Threading.Tasks;
using Modbus.Device; 
using Jalmenex.Common.Tools;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.CommonConfiguration.Extensions;
using Jalmenex.Configurer.Brand.Properties;
using Jalmenex.Configurer.Localization.Properties;
using Configurer.CommonObjects;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Firmware;
using Configurer.CommonObjects.Interfaces;
using Configurer.CommonObjects.ProjectClasses;
using Configurer.CommonObjects.Services;
using Attribute = Configurer.CommonObjects.ConfigurationClasses.Attribute;
using Base = Jalmenex.Configurer.Brand.Properties.Resources;
using Local = Jalmenex.Configurer.Localization.Properties.Resources;
using Mx = CommonMxCommunication.Properties.Resources;
using CommonMxCommunication.ApplicationLayer.Services;
using CommonMxCommunication.Services;
using CommonMxCommunication.InfrastructureLayer.Details.Services;
using Modbus;

namespace CommonMxCommunication.Communications
{
    /// <summary>
    /// IsReference makes the serializer keep object identity, so a communication referenced from
    /// several places is written once and restored as one shared instance.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class MxDeviceCommunication : IDeviceCommunication, ISnifferCommunication
    {
        /// <summary>
        /// Services are keyed by the simple name of their interface, because GetService looks them
        /// up by typeof(T).Name. The field is serialized, and OnDeserialized adds back any entries
        /// that are missing.
        /// </summary>
        [DataMember]
        protected Dictionary<string, IDeviceService> _availableServices;

        public String ProtocolName => Mx.MxProtocol;
        /// <summary>
        /// When a port is given, it is included as "host:port". Equals and GetHashCode compare only
        /// this value.
        /// </summary>
        [DataMember]
        public string Address { get; private set; }
        [DataMember]
        public string Version { get; internal set; }
        [DataMember(IsRequired = false)]
        public string ProtocolVersion { get; internal set; }
        /// <summary>
        /// Not serialized. It is set only during an online check, and only when AlgorithmGroup is
        /// non-empty, so otherwise it stays null.
        /// </summary>
        public string IdentityHash { get; private set; }
        /// <summary>
        /// Наборы данных для хранения параметров устройства
        /// </summary>
        public List<IDeviceConfiguration> DeviceConfigurations { get; set; }
        /// <summary>
        /// Номер устройства
        /// </summary>
        [DataMember]
        public string DeviceNumber { get; internal set; }
        /// <summary>
        /// Текущее устройство (нужно для дополнительной идентификации)
        /// </summary>
        [DataMember]
        public Device CurrentDevice { get; set; }
        /// <summary>
        /// Имя алгоритма
        /// </summary>
        [DataMember]
        public string AlgorithmName { get; internal set; }

        /// <summary>
        /// Номер группы алгоритма
        /// </summary>
        [DataMember]
        public string AlgorithmGroup { get; internal set; }

        /// <summary>
        /// Номер алгоритма
        /// </summary>
        [DataMember]
        public string AlgorithmNumber { get; internal set; }
        /// <summary>
        /// Внутреннее имя устройства
        /// </summary>
        [DataMember]
        public string DeviceInnerName { get; internal set; }
        /// <summary>
        /// Адрес устройства
        /// </summary>
        [DataMember]
        public byte ModbusAddress { get; private set; }

        /// <summary>
        /// Empty when DeviceNumber is blank. Otherwise the localized label is followed by the
        /// number.
        /// </summary>
        public string AdditionalInfo => !string.IsNullOrWhiteSpace(DeviceNumber)
                                            ? Local.DeviceNumber + " " + DeviceNumber
                                            : "";
        public Bitmap OnlineImage => Mx.Mx200Online;
        public Bitmap OfflineImage => Mx.Mx200Offline;

        /// <summary>
        /// The port is joined to the address only when it is not the empty string, so address "dev"
        /// with port "502" gives "dev:502" and with the default "" gives "dev". Without
        /// algorithmParameters the three algorithm fields stay null, and IsAlgorithmSupported then
        /// returns false.
        /// </summary>
        protected MxDeviceCommunication(byte modbusAddress, string address, string port = "", string version = "", AlgorithmParameters algorithmParameters = null, bool areServicesAvailable = true)
        {
            ModbusAddress = modbusAddress;
            Address = port == string.Empty ? address : address + ":" + port;
            Version = version;
            if (algorithmParameters != null)
            {
                AlgorithmName = algorithmParameters.AlgorithmName;
                AlgorithmGroup = algorithmParameters.AlgorithmGroup;
                AlgorithmNumber = algorithmParameters.AlgorithmNumber;
            }
            // Services are built last, so each service receives an instance whose address and
            // algorithm fields are already set.
            CreateAvailableServices(areServicesAvailable);
        }

        private void CreateAvailableServices(bool areServicesAvailable)
        {
            if (areServicesAvailable)
            {
                // Every service except CalibrationService gets this instance. Passing false leaves
                // the dictionary empty, so GetService returns null for every type.
                _availableServices = new Dictionary<string, IDeviceService>()
                {
                    {nameof(IPasswordService), new PasswordService(this)},
                    {nameof(IInfoService), new InfoService(this)},
                    {nameof(IReadWriteService), new ReadWriteService(this)},
                    {nameof(IFirmwareAutoUpdateService), new FirmwareAutoUpdateService(this)},
                    {nameof(IFirmwareUpdateService), new FirmwareUpdateService(this)},
                    {nameof(IRebootService), new RebootService(this)},
                    {nameof(ICalibrationService), new CalibrationService()}
                };
            }
            else
                _availableServices = new Dictionary<string, IDeviceService>();
        }

        /// <summary>
        /// The abstract members below are the transport and protocol that each subclass implements.
        /// The shared code here relies on GetModbusMaster, ReleaseModbusMaster and
        /// CopyBaseCommunication.
        /// </summary>
        public abstract ICommunicationSettings GetCommunicationSettings();

        public abstract Task<ReadWriteResult> WriteParameters(IEnumerable<Parameter> parameters); 

        public abstract Task<Dictionary<Parameter, object>> ReadParametersValues(IEnumerable<Parameter> parameters);

        public abstract Task<ReadWriteResult> WriteAttributes(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes);

        public abstract Task<ReadWriteResult> UpdateAttributes(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes);
       
        public abstract Task<Dictionary<Attribute, object>> ReadAttributesValues(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes);
        
        public abstract Task<Device> RereadDevice(string password, System.Threading.CancellationToken cancellationToken);

        public abstract Task<bool> Ping(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Any failure, including failing to obtain a master, is reported as NotFound and never
        /// thrown.
        /// </summary>
        public async Task<DeviceOnlineStatus> CheckIsOnline()
        {
            try
            {
                var master = await GetModbusMaster();
                return await CheckIsOnline(master);
            }
            catch (Exception)
            {
                return DeviceOnlineStatus.NotFound;
            }
        }

        public abstract Task<ReadWriteResult> UpdateParameters(IEnumerable<Parameter> parameters);

        /// <summary>
        /// A master obtained here is released by CheckIsOnline(master) in its finally block, so
        /// callers must not reuse it afterwards.
        /// </summary>
        public abstract Task<ModbusMaster> GetModbusMaster();

        public abstract void ReleaseModbusMaster();

        /// <summary>
        /// The copy is handed to ReadConfigurationAsync as the communication of the device read
        /// back during the online check.
        /// </summary>
        protected abstract MxDeviceCommunication CopyBaseCommunication();

        /// <summary>
        /// Steps: read the device-info and algorithm registers through one shared register reader,
        /// fill in DeviceInnerName if it is missing, hash the reported algorithm data, then run the
        /// supported or unsupported check. Any exception becomes NotFound. The finally block
        /// releases the master on every path.
        /// </summary>
        protected async Task<DeviceOnlineStatus> CheckIsOnline(ModbusMaster master)
        {

            try
            {
                var readRegService = new ReadRegisterService(master, ModbusAddress);
                var service = new ReadDeviceParametersService(new ReadDeviceInfoParametersService(readRegService),
                    new ReadAlgorithmParametersService(readRegService));
                var deviceParametersData = await service.ReadParametersAsync();
                // This runs before the comparison, so the inner name is filled in even when the
                // device later turns out to be different.
                UpdateEmptyDeviceParameters(deviceParametersData);
                if (IsAlgorithmSupported())
                {
                    // The hash uses the values the device reports, not the stored AlgorithmGroup,
                    // AlgorithmNumber and Version.
                    CalculateHash(deviceParametersData.AlgorithmGroup, deviceParametersData.AlgorithmNumber, deviceParametersData.AlgorithmVersion);
                }
                // The branch depends only on the stored AlgorithmGroup, not on anything the device
                // reports.
                var status = IsAlgorithmSupported() ? await CheckSupportedAlgorithmDevice(master, deviceParametersData) : await CheckNonSupportedAlgorithmDevice(master, deviceParametersData);
                return status;
            }
            catch (Exception)
            {
                return DeviceOnlineStatus.NotFound;
            }
            finally
            {
                ReleaseModbusMaster();
            }
        }

        /// <summary>
        /// Only fills an empty name, so a name already set is never overwritten by what the device
        /// reports.
        /// </summary>
        private void UpdateEmptyDeviceParameters(CommonMxCommunication.ApplicationLayer.BoundaryDataObjects.DeviceParametersData deviceParametersData)
        {
            if (string.IsNullOrEmpty(DeviceInnerName))
                DeviceInnerName = deviceParametersData.DeviceName;
        }

        /// <summary>
        /// Group, number and version are combined in that order into an MD5-based string through
        /// the collection extension.
        /// </summary>
        private void CalculateHash(string algorithmGroup, string algorithmNumber, string algorithmVersion)
        {
            IdentityHash = new List<string> { algorithmGroup, algorithmNumber, algorithmVersion }.CalculateStringCollectionHashMd5();
        }

        /// <summary>
        /// A matching factory number means identical without further reads. Otherwise the full
        /// configuration is read using the session password. Any Error-level status gives
        /// UnableToRead. If CurrentDevice is null, the Equals call throws and the caller's catch
        /// reports NotFound.
        /// </summary>
        private async Task<DeviceOnlineStatus> CheckNonSupportedAlgorithmDevice(ModbusMaster master, CommonMxCommunication.ApplicationLayer.BoundaryDataObjects.DeviceParametersData deviceParametersData)
        {
            if (string.Equals(DeviceNumber, deviceParametersData.FactoryNumber, StringComparison.InvariantCulture))
                return DeviceOnlineStatus.Identical;

            var connection = new DeviceModbusConnection(master, ModbusAddress);
            var device = await connection.ReadConfigurationAsync(CopyBaseCommunication(), Password, new List<AdditionalStatus>(), System.Threading.CancellationToken.None);
            if (device.Statuses.Any(status => status.ErrorLevel == ErrorLevel.Error))
                return DeviceOnlineStatus.UnableToRead;

            var isSame = CurrentDevice.Equals(device);
            // Taking the factory number on a match means the next check ends at the first
            // comparison without reading the configuration again.
            if (isSame) DeviceNumber = deviceParametersData.FactoryNumber;
            return isSame ? DeviceOnlineStatus.Identical : DeviceOnlineStatus.Different;
        }

        /// <summary>
        /// Checks run from cheapest to most costly: factory number, then algorithm group and name,
        /// then algorithm number and version, and only then the full configuration read. The first
        /// failed check decides the status.
        /// </summary>
        private async Task<DeviceOnlineStatus> CheckSupportedAlgorithmDevice(ModbusMaster master, CommonMxCommunication.ApplicationLayer.BoundaryDataObjects.DeviceParametersData deviceParametersData)
        {
            if (string.Equals(DeviceNumber, deviceParametersData.FactoryNumber, StringComparison.InvariantCulture))
                return DeviceOnlineStatus.Identical;

            // The group comparison ignores case under the current culture. A device that reports
            // no algorithm name is treated as absent.
            if (!string.Equals(AlgorithmGroup, deviceParametersData.AlgorithmGroup, StringComparison.CurrentCultureIgnoreCase) ||
                string.IsNullOrEmpty(deviceParametersData.AlgorithmName))
                return DeviceOnlineStatus.NotFound;

            // A missing number or version gives NotFound. A version string that
            // System.Version.Parse rejects throws, and CheckIsOnline(master) turns that into
            // NotFound.
            if (string.IsNullOrEmpty(deviceParametersData.AlgorithmNumber) ||
                string.IsNullOrEmpty(deviceParametersData.AlgorithmVersion) ||
                VersionChecker.IsCurrentVersionEqualOrHigher(System.Version.Parse(deviceParametersData.AlgorithmVersion), System.Version.Parse("0.0")))
                return DeviceOnlineStatus.NotFound;

            // Version here is the version given to the constructor, compared with the device's
            // algorithm version. For example, stored "1.2" against reported "1.3" gives
            // AlgorithmDoesNotMatch without reading the configuration.
            if (!string.Equals(AlgorithmNumber, deviceParametersData.AlgorithmNumber, StringComparison.CurrentCultureIgnoreCase) ||
                !string.Equals(Version, deviceParametersData.AlgorithmVersion, StringComparison.CurrentCultureIgnoreCase))
                return DeviceOnlineStatus.AlgorithmDoesNotMatch;
            
            //Если алгоритмы одинаковые, но заводские номера не одинаковые - читаем конфигурацию устройства.
            var connection = new DeviceModbusConnection(master, ModbusAddress);
            var device = await connection.ReadConfigurationAsync(CopyBaseCommunication(), Password, new List<AdditionalStatus>(), System.Threading.CancellationToken.None);
            if (device.Statuses.Any(status => status.ErrorLevel == ErrorLevel.Error))
                return DeviceOnlineStatus.UnableToRead;

            // As in the unsupported branch, a match takes the factory number so that later checks
            // can stop early.
            var isSame = CurrentDevice.Equals(device);
            if (isSame) DeviceNumber = deviceParametersData.FactoryNumber;
            return isSame ? DeviceOnlineStatus.Identical : DeviceOnlineStatus.Different;
        }

        /// <summary>
        /// Falls back to "" when no PasswordService is registered, for example when services were
        /// disabled in the constructor.
        /// </summary>
        internal string Password => (this.GetService<IPasswordService>() as PasswordService)?.CurrentSessionPassword ?? "";

        /// <summary>
        /// Identity is the address string alone. Two instances at "dev:502" with different
        /// ModbusAddress values are equal, and GetHashCode agrees with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            var mxComm = obj as MxDeviceCommunication;
            if (mxComm == null) return false;
            return Address == mxComm.Address;
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }
        
        public abstract Task LockConnection();

        public abstract void ReleaseConnection();

        public abstract Task WriteDataAsync(byte[] message);

        public abstract Task<byte[]> ReadDataAsync();

        public abstract Task<byte[]> ReadDataAsync(int count);

        /// <summary>
        /// Each parameter's registers are read and applied through UpdateValueFromDevice. Results
        /// are sorted into successful, out-of-range and failed. A timeout or an unknown error fails
        /// only that parameter and the loop goes on. Disconnect errors stop the loop. The message
        /// is overwritten by out-of-range, disconnect and timeout errors, but an unknown error sets
        /// it only while it is still empty.
        /// </summary>
        protected async Task<ReadWriteResult> UpdateModbusParameters(ModbusMaster master, byte slaveAddress, IEnumerable<Parameter> parameters)
        {
            const string method = nameof(UpdateModbusParameters);
            Type type = (typeof(MxDeviceCommunication));
            var successful = new List<Parameter>();
            var failed = new List<Parameter>();
            var failedOutOfRange = new List<Parameter>();
            // Materialized once, because the disconnect handlers call Except on the full list.
            var parameterList = parameters as IList<Parameter> ?? parameters.ToList();
            string message = string.Empty;
            foreach (var parameter in parameterList)
            {
                // The cast is outside the try, so a parameter with another communication type
                // throws out of the method instead of being counted as failed.
                var mxParameterCom = (ParameterCommunication)parameter.CommunicationParameters;
                try
                {
                    // The current value is passed to ReadRegistry along with the register address.
                    var valueObject = await mxParameterCom.ReadRegistry(master, slaveAddress, parameter.Value);
                    if (parameter.UpdateValueFromDevice(valueObject) == ParameterUpdateResult.OutOfRange)
                    {
                        JalmenexLogging.LogErrorMessage(type, method, parameter.Name, Local.ReadParamsOutOfRangeError, mxParameterCom.ToString());
                        failedOutOfRange.Add(parameter);
                        message = Local.ReadParamsOutOfRangeError;
                    }
                    else
                        successful.Add(parameter);
                }
                catch (InvalidOperationException e)
                {
                    JalmenexLogging.LogErrorException(type, method, parameter.Name, e, mxParameterCom.ToString());
                    // A lost connection means no later parameter in the list can succeed, so every
                    // parameter not yet read successfully or failed, including the current one and
                    // those after it, is marked failed and the loop stops. Parameters already out of
                    // range stay in both the out-of-range list and the failed list, since only
                    // successful and failed ones are excluded.
                    failed.AddRange(parameterList.Except(successful).Except(failed));
                    message = String.Format(Local.ReadParamsDisconnectError, Base.AppTitleMessage);
                    break;
                }
                catch (System.IO.IOException e)
                {
                    JalmenexLogging.LogErrorException(type, method, parameter.Name, e, mxParameterCom.ToString());
                    failed.AddRange(parameterList.Except(successful).Except(failed));
                    message = String.Format(Local.ReadParamsDisconnectError, Base.AppTitleMessage);
                    break;
                }
                catch(TimeoutException e)
                {
                    // Unlike a disconnect, a timeout fails only this parameter, and reading
                    // continues with the next one.
                    JalmenexLogging.LogErrorException(type, method, parameter.Name, e, mxParameterCom.ToString());
                    failed.Add(parameter);
                    message = String.Format(Local.ReadParamsTimeoutError, Base.AppTitleMessage);
                }
                catch (Exception e)
                {
                    JalmenexLogging.LogErrorException(type, method, parameter.Name, e, mxParameterCom.ToString());
                    failed.Add(parameter);
                    if (string.IsNullOrWhiteSpace(message))
                        message = String.Format(Local.ReadUnknownError, Base.AppTitleMessage, Base.AppTitleMessageLowecase);
                }
            }
            // Example: three parameters, two read and one out of range, give ReadPartialStatus
            // with the out-of-range list. No successes but some out of range gives
            // ReadFailedStatus. With no out-of-range parameters, the status depends only on
            // whether anything succeeded.
            if (!failed.Any() && !failedOutOfRange.Any())
                return new ReadWriteResult(successful);
            if (failedOutOfRange.Any() && successful.Any())
                return new ReadWriteResult(successful, failed, failedOutOfRange, ReadWriteStatus.ReadPartialStatus, message);
            if (failedOutOfRange.Any() && !successful.Any())
                return new ReadWriteResult(successful, failed, failedOutOfRange, ReadWriteStatus.ReadFailedStatus, message);
            return successful.Any() ? new ReadWriteResult(successful, failed, ReadWriteStatus.ReadPartialStatus, message): new ReadWriteResult(successful, failed, ReadWriteStatus.ReadFailedStatus, message);
        }
        /// <summary>
        /// Writes each parameter's Value through its ParameterCommunication and clears IsChanged
        /// only after that write succeeds. Disconnects stop the loop. Timeouts and other errors
        /// fail one parameter and are not logged. The start, finish and elapsed time are always
        /// logged.
        /// </summary>
        protected async Task<ReadWriteResult> WriteModbusParameters(ModbusMaster master, byte slaveAddress, IEnumerable<Parameter> parameters)
        {
            const string method = nameof(WriteModbusParameters);
            var type = GetType();
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            JalmenexLogging.LogMethodStartingFinished(type, method, string.Empty);
            var successful = new List<Parameter>();
            var failed = new List<Parameter>();
            string message = string.Empty;
            try
            {
                // Enumerating inside the try means that even an enumeration error still reaches
                // the finish and elapsed-time logging.
                var parametersList = parameters.ToList();
                foreach (var parameter in parametersList)
                {
                    var mxParameterCom = (ParameterCommunication) parameter.CommunicationParameters;
                    try
                    {
                        await mxParameterCom.WriteRegistry(master, slaveAddress, parameter.Value);
                        // Cleared only after a successful write, so a failed parameter still
                        // counts as changed and will be sent again later.
                        parameter.IsChanged = false;
                        successful.Add(parameter);
                    }
                    catch (InvalidOperationException e)
                    {
                        JalmenexLogging.LogErrorException(type, method, parameter.Name, e, mxParameterCom.ToString());
                        // On a disconnect, every parameter not yet written, including the current
                        // one, is appended to the failures already collected, and writing stops. A
                        // parameter that timed out earlier is already in failed and is not added again.
                        failed = failed.Concat(parametersList.Except(successful).Except(failed)).ToList();
                        message = String.Format(Local.WriteParamsDisconnectError, Base.AppTitleMessage);
                        break;
                    }
                    catch (System.IO.IOException e)
                    {
                        JalmenexLogging.LogErrorException(type, method, parameter.Name, e, mxParameterCom.ToString());
                        failed = failed.Concat(parametersList.Except(successful).Except(failed)).ToList();
                        message = String.Format(Local.WriteParamsDisconnectError, Base.AppTitleMessage);
                        break;
                    }
                    catch (TimeoutException)
                    {
                        failed.Add(parameter);
                        message = String.Format(Local.WriteParamsTimeoutError, Base.AppTitleMessage);
                    }
                    catch (Exception)
                    {
                        failed.Add(parameter);
                        if (string.IsNullOrWhiteSpace(message))
                            message = String.Format(Local.WriteUnknownError, Base.AppTitleMessage);
                    }
                }
                // No failures gives a success-only result. Otherwise the result is partial when at
                // least one write succeeded, and failed when none did.
                if (!failed.Any())
                    return new ReadWriteResult(successful);
                return successful.Any()
                    ? new ReadWriteResult(successful, failed, ReadWriteStatus.ReadPartialStatus,
                        message)
                    : new ReadWriteResult(successful, failed, ReadWriteStatus.ReadFailedStatus, message);
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions, so each call has a
                // matching finish entry and an elapsed time.
                JalmenexLogging.LogMethodStartingFinished(type, method, string.Empty, false);
                sw.Stop();
                JalmenexLogging.LogElapsedTime(type, method, sw.Elapsed);
            }
        }

        /// <summary>
        /// Best-effort read. A parameter whose read throws, or whose read returns null, is left out
        /// of the result with no other signal, so callers must treat a missing key as unread. A
        /// duplicate parameter keeps the value from its last read.
        /// </summary>
        protected async Task<Dictionary<Parameter, Object>> ReadModbusParametersValues(ModbusMaster master, byte slaveAddress, IEnumerable<Parameter> parameters)
        {
            const string method = nameof(UpdateModbusParameters);
            Type type = (typeof(MxDeviceCommunication));
            var result = new Dictionary<Parameter, Object>();
            foreach (var parameter in parameters)
            {
                var mxParameterCom = (ParameterCommunication)parameter.CommunicationParameters;
                try
                {
                    var parameterValue = await mxParameterCom.ReadRegistry(master, slaveAddress, parameter.Value);
                    if (parameterValue != null) result[parameter] = parameterValue;
                }
                catch (Exception e)
                {
                    JalmenexLogging.LogErrorException(type, method, parameter.Name, e, mxParameterCom.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// When the field is null, a new empty dictionary is returned, and entries added to it are
        /// lost. After construction or deserialization the field is never null.
        /// </summary>
        internal Dictionary<string, IDeviceService> AvailableServices =>
            _availableServices ?? new Dictionary<string, IDeviceService>();

        /// <summary>
        /// T must be the interface whose name was used as the key, such as IPasswordService. A
        /// concrete class name finds nothing, and a stored service that is not a T comes back as
        /// null.
        /// </summary>
        public T GetService<T>() where T : class
        {
            return (AvailableServices.TryGetValue(typeof(T).Name, out var service)) ? (service as T) : null;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers affect this instance's services.
        /// </summary>
        public IDictionary<string, IDeviceService> GetServices()
        {
            return AvailableServices;
        }

        /// <summary>
        /// Read-only view of the same services, with the same empty fallback as AvailableServices.
        /// </summary>
        public IReadOnlyDictionary<string, IDeviceService> CommunicationServices =>
            _availableServices ?? new Dictionary<string, IDeviceService>();

        /// <summary>
        /// Runs after deserialization and adds any of the five services listed below that the saved
        /// data lacked. PasswordService and InfoService are not added here, so they exist only if
        /// they were serialized.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Data without the services field leaves it null: a new dictionary keeps the services
            // restored below.
            _availableServices = _availableServices ?? new Dictionary<string, IDeviceService>();
            // Entries restored from data are kept. Only absent keys are filled, each with a
            // service bound to this instance.
            if (!AvailableServices.ContainsKey(nameof(IReadWriteService)))
                AvailableServices[nameof(IReadWriteService)] = new ReadWriteService(this);
            if (!AvailableServices.ContainsKey(nameof(IRebootService)))
                AvailableServices[nameof(IRebootService)] = new RebootService(this);
            if (!AvailableServices.ContainsKey(nameof(IFirmwareAutoUpdateService)))
                AvailableServices[nameof(IFirmwareAutoUpdateService)] = new FirmwareAutoUpdateService(this);
            if (!AvailableServices.ContainsKey(nameof(IFirmwareUpdateService)))
                AvailableServices[nameof(IFirmwareUpdateService)] = new FirmwareUpdateService(this);
            if (!AvailableServices.ContainsKey(nameof(ICalibrationService)))
                AvailableServices[nameof(ICalibrationService)] = new CalibrationService();
        }

        /// <summary>
        /// Support depends only on the stored group being non-empty, as set by the constructor from
        /// the algorithm parameters.
        /// </summary>
        private bool IsAlgorithmSupported()
        {
            return !string.IsNullOrEmpty(AlgorithmGroup);
        }

    }
}
