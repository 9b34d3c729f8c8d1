// Stand-in for the configurator's localized strings (Jalmenex.Configurer.Localization.Properties):
// short plain English texts for the keys the library reads. A text used with string.Format has
// the matching {0}, {1} placeholders; a text that the caller completes by appending a value ends
// with a space.
using System.Globalization;
using System.Reflection;

namespace Jalmenex.Configurer.Localization.Properties
{
    public static class Resources
    {
        /// <summary>Looks a text up by its key name; null for a key this class does not hold.</summary>
        public static System.Resources.ResourceManager ResourceManager { get; } = new PropertyResourceManager();

        private sealed class PropertyResourceManager : System.Resources.ResourceManager
        {
            public override string GetString(string name) => GetString(name, null);

            /// <summary>
            /// The culture argument is ignored, so every culture gets the same text.
            /// ResourceManager, by contrast, looks the name up in the resources of the given
            /// culture, or of the current UI culture when it is null, and falls back through its
            /// parent cultures.
            /// </summary>
            public override string GetString(string name, CultureInfo culture)
            {
                // In this stub a null name is taken as an empty one and so gives null, unlike
                // ResourceManager.GetString, which throws ArgumentNullException. A name that
                // matches no public static string property gives null, as an unknown name does in
                // ResourceManager. "ResourceManager" itself is one such name, because its property
                // is not a string.
                var property = typeof(Resources).GetProperty(name ?? string.Empty, BindingFlags.Public | BindingFlags.Static);
                return property?.PropertyType == typeof(string) ? (string)property.GetValue(null) : null;
            }
        }

        // Device identity and information.
        public static string AlgorithmGroup => "Algorithm group";
        public static string AlgorithmName => "Algorithm name";
        public static string AlgorithmNumber => "Algorithm number";
        public static string AlgorithmVersion => "Algorithm version";
        public static string DeviceNameInfo => "Device name";
        public static string DeviceNumber => "Device No.";
        public static string DeviceParametersReadingError => "Could not read the device parameter: ";
        public static string FirmwareVersion => "Firmware version";
        public static string ProtocolVersion => "Protocol version";
        public static string ConfigurationProtocol_TimeInfo => "Device time";

        // Keys that the project's own CommonMxCommunication.Properties.Resources also holds; they
        // are here too because files that import only this namespace read them from this class.
        public static string Parameter => "Parameter";
        public static string Parameters => "Parameters";
        public static string Protocol => "Protocol";
        public static string ProtocolByteOrderTitle => "Byte order";
        public static string ProtocolBigEndianByteOrder => "Big-endian (high byte first)";
        public static string ProtocolWordOrderTitle => "Word order";
        public static string ProtocolLittleEndianWordOrder => "Little-endian (low word first)";
        public static string ReadFunction => "Read function";
        public static string WriteFunction => "Write function";
        public static string RegistryCount => "Register count";
        public static string SerialNumberInfo => "Serial number";
        public static string SoftwareVersionInfo => "Software version";
        public static string ServiceCreationError => "A device service could not be created.";
        public static string StringMaxLengthError => "The text must not be longer than {0} characters.";
        public static string UnknownError => "Unknown error.";

        // Modbus map table columns.
        public static string Group => "Group";
        public static string Address => "Address";
        public static string AddressHex => "Address (hex)";
        public static string DataType => "Data type";
        public static string ModbusTcp => "Modbus TCP";

        // Languages, read by name as "NotificationLocale" + the upper-cased language code.
        public static string NotificationLocaleEN => "English";
        public static string NotificationLocaleRU => "Russian";
        public static string NotificationLocaleDE => "German";
        public static string NotificationLocaleUK => "Ukrainian";

        // Reading and writing parameters.
        public static string ReadParamsOutOfRangeError => "The value read from the device is out of range.";
        public static string ReadParamsDisconnectError => "The device is not connected. {0} could not read the parameters.";
        public static string ReadParamsTimeoutError => "The device did not answer in time. {0} could not read some parameters.";
        public static string ReadUnknownError => "{0} could not read some parameters. See the {1} log for details.";
        public static string WriteParamsDisconnectError => "The device is not connected. {0} could not write the parameters.";
        public static string WriteParamsTimeoutError => "The device did not answer in time. {0} could not write some parameters.";
        public static string WriteUnknownError => "{0} could not write some parameters.";
        public static string ParamValueWrongFormatError => "The value has a wrong format.";
        public static string UnitOfMesurement => "Unit of measurement";
        public static string CommonSettingsProtocolReadWriteTimeoutTip => "Enter a time-out from {0} to {1} ms.";

        // Value types, followed by the size in bits or the number of values.
        public static string ConfigurationProtocol_DateTimeValueType => "Date and time";
        public static string ConfigurationProtocol_DateValueType => "Date";
        public static string ConfigurationProtocol_EnumValueType => "List";
        public static string ConfigurationProtocol_FixPointValueType => "Fixed point";
        public static string ConfigurationProtocol_FloatValueType => "Float";
        public static string ConfigurationProtocol_SignedValueType => "Signed integer";
        public static string ConfigurationProtocol_StringValueType => "String";
        public static string ConfigurationProtocol_TimeValueType => "Time";
        public static string ConfigurationProtocol_UnsignedValueType => "Unsigned integer";

        // Reading the configuration from the device.
        public static string ConfigurationProtocol_AdditionalInfoGetDevLocaleFail => "Could not determine the device language.";
        public static string ConfigurationProtocol_AdditionalInfoGetDevParameterLocaleFail => "Some parameters use a language different from the rest of the device.";
        public static string ConfigurationProtocol_AdditionalInfoNoMatchLocale => "The device language ({0}) differs from the application language.";
        public static string ConfigurationProtocol_AdditionalInfoNoCurrentPrg => "The device has no current program; the default program was read.";
        public static string ConfigurationProtocol_AdditionalInfoNoEeprom => "Some parameter values could not be read from the device. {0} shows them without values.";
        public static string ConfigurationProtocol_AdditionalInfoNoProgramOnDevice => "The device holds no program that {0} can read.";
        public static string ConfigurationProtocol_AdditionalInfoPasswordRequired => "A password is required to read the device configuration.";
        public static string ConfigurationProtocol_AdditionalInfoProtocolVersionNotSupported => "This protocol version is not supported by {0}.";
        public static string ConfigurationProtocol_DeviceDisconnectedError => "The device was disconnected.";
        public static string ConfigurationProtocol_InvalidArgument => "The device configuration holds an invalid value.";
        public static string ConfigurationProtocol_LogConfigurationTreeConstructionError => "The configuration tree could not be built from the current program.";
        public static string ConfigurationProtocol_LogCurrentPrgDownloadError => "The current program could not be read from the device.";
        public static string ConfigurationProtocol_LogDefaultPrgDownloadError => "The default program could not be read from the device.";
        public static string ConfigurationProtocol_LogDefaultPrgPasswordError => "The default program could not be decrypted with the password.";

        // Decoding the stored program and building the device.
        public static string ConfigurationProtocol_AttributeCreationError => "An attribute could not be created. Update {0} or see the {1} log for details.";
        public static string ConfigurationProtocol_AttributeCreationErrorTxt => "Attribute of node {0} with modifier {1} could not be created.";
        public static string ConfigurationProtocol_ContainerSupportedVersions => "Supported container versions: 1.";
        public static string ConfigurationProtocol_ContainerVersionNotSupportedError => "The container version is not supported. ";
        public static string ConfigurationProtocol_ContainerWasNotFoundError => "The container was not found in the program.";
        public static string ConfigurationProtocol_ConverterCreationErrorTxt => "No value converter for node {0} of type {1}.";
        public static string ConfigurationProtocol_ConvertingError => "The device program could not be converted into a configuration.";
        public static string ConfigurationProtocol_CrcCheckError => "The program checksum is wrong.";
        public static string ConfigurationProtocol_DefaultValueAttributeCreationErrorTxt => "The default value of node {0} could not be read.";
        public static string ConfigurationProtocol_DescriptorsConstructionError => "The node descriptors could not be read at position ";
        public static string ConfigurationProtocol_DeviceVersionNotSupportedError => "This device version is not supported by {0}.";
        public static string ConfigurationProtocol_DuplicateParametersFound => "Several parameters have the UID {0}.";
        public static string ConfigurationProtocol_MaxValueAttributeCreationErrorTxt => "The maximum value of node {0} could not be read.";
        public static string ConfigurationProtocol_MinValueAttributeCreationErrorTxt => "The minimum value of node {0} could not be read.";
        public static string ConfigurationProtocol_MissingUidFound => "Some parameters have no UID.";
        public static string ConfigurationProtocol_NodeConstructingError => "A node of the configuration tree could not be read.";
        public static string ConfigurationProtocol_NodeDescriptorConstructionError => "The node descriptor could not be read.";
        public static string ConfigurationProtocol_NodePropertyConstructionError => "The node properties could not be read at position ";
        public static string ConfigurationProtocol_OverlappingRegistersFound => "Parameters overlap at register {0}.";
        public static string ConfigurationProtocol_ParameterCreationError => "A parameter of type {0} could not be created.";
        public static string ConfigurationProtocol_StringsConstructionError => "The strings could not be read at byte ";
        public static string ConfigurationProtocol_TreeOptionsError => "The tree options could not be read.";

        // Device services.
        public static string ConfigurationProtocol_ArchiveServiceNotFound => "The device has no archive.";
        public static string ConfigurationProtocol_DeviceInfoContainerServiceNotFound => "The device has no information container.";
        public static string ConfigurationProtocol_TimeServiceNotFound => "The device has no clock.";
        public static string ConfigurationProtocol_StatusBadQuality => "Bad quality";
        public static string Archive_ReadingIndexError => "The archive index could not be read.";
        public static string Archive_DecryptingIndexError => "The archive index could not be decrypted.";
        public static string Archive_ReadingArchivePartError => "Could not read archive part ";
        public static string Archive_DecryptingArchivePartError => "Could not decrypt archive part ";
        public static string PasswordRecordingError => "The password could not be written to the device.";
        public static string Reboot_WritingError => "The restart command could not be written to the device.";
        public static string TimeWritingError => "Could not write {0} to register {1}.";
        public static string UniversalGateway_ReadingError => "Could not read {0} from register {1}.";
        public static string UniversalGateway_WritingError => "Could not write {0} to register {1}.";

        // Firmware.
        public static string ConfigurationProtocol_FirmwareFileExtension => ".fw";
        public static string ConfigurationProtocol_FirmwareFileFilter => "Firmware files (*.fw;*.exe)|*.fw;*.exe";
        public static string ConfigurationProtocol_FirmwareUpdateConfirmationInfo => "The device will be restarted during the firmware update. Continue?";
        public static string ConfigurationProtocol_FirmwareUpdateFinalMessage => "The firmware was updated.";
        public static string FirmwareAutoUpdate_DevicesMatching => "DevicesMatching";
    }
}
