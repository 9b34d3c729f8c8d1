/*
 * Coordinates a device firmware update. It owns a lazily built file updater, which does the
 * transfer, and a lazily built local catalog of available firmware, both created from the current
 * device link. UpdateFirmware(progress) first resolves which file to send, from the catalog
 * selection, a file path already set, or the highest catalog version, and then hands that path to
 * the file updater. UpdateFirmware(UpdateType) instead demands a valid path for the chosen source.
 * Only the device link is serialized and deserialization recreates both helpers, so selections and
 * file paths do not survive it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Firmware;
using Configurer.CommonObjects.Services;
using Configurer.CommonObjects.Services.FirmwareServices;
using Modbus.Device;
using Modbus.Extensions.Enron;
using Jalmenex.Configuration;
using Jalmenex.Configurer.Localization.Properties;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.InfrastructureLayer.Details.Interfaces;
using CommonMxCommunication.InfrastructureLayer.Details.Services;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис обновления прошивки устройства
    /// </summary>
    [DataContract(IsReference = true)]
    public class FirmwareUpdateService : IFirmwareUpdateService, IDeviceService, ICommunicationRequiredService
    {
        #region private Const

        private const string RestartMessage = "I will restart the device now!";
        private const ushort RestartMessageAddress = 0xdead;

        #endregion

        #region Private fields

        [DataMember] private MxDeviceCommunication _mxDeviceCommunication;
        private Lazy<FirmwareFileUpdate> _firmwareFileUpdate;
        private Lazy<FirmwareContentUpdateLocal> _firmwareContentUpdateLocal;

        #endregion

        #region Constructor

        /// <summary>
        /// Creating the service touches neither the device nor the disk; both helpers are built on
        /// first use.
        /// </summary>
        public FirmwareUpdateService(MxDeviceCommunication communication)
        {
            _mxDeviceCommunication = communication;
            Initialize();
        }

        #endregion

        #region Public implementation

        /// <summary>
        /// After SelectFirmwareFilePath, a path that is empty or names no existing file is rebuilt
        /// from the firmware files path, the device category and the selected entry. With no
        /// category the path goes to the file updater unchanged, which then throws
        /// FileNotFoundException.
        /// </summary>
        public async Task<bool> UpdateFirmware(IProgress<int> progress = null)
        {
            SelectFirmwareFilePath();
            if (string.IsNullOrWhiteSpace(FileFirmwareUpdate.FilePath) || !File.Exists(FileFirmwareUpdate.FilePath))
            {
                if (!string.IsNullOrEmpty(ContentFirmwareUpdate.FirmwareCategory))
                {
                    string vendorPath;

                    // A folder under the category is chosen when its full path contains the
                    // selected version text; e.g. version "2.0" picks a folder named "Dev.2.0".
                    if (ContentFirmwareUpdate.SelectedVersion != null
                        && Directory.GetDirectories(Path.Combine(Settings.Default.AutoDetectionFirmwareFilesPath,
                                ContentFirmwareUpdate.FirmwareCategory))
                            .Any(dir => dir.Contains(ContentFirmwareUpdate.SelectedVersion)))
                    {
                        vendorPath = Directory.GetDirectories(Path.Combine(Settings.Default.AutoDetectionFirmwareFilesPath,
                                ContentFirmwareUpdate.FirmwareCategory))
                            .FirstOrDefault(dir => dir.Contains(ContentFirmwareUpdate.SelectedVersion));
                    }
                    else
                    {
                        // With no version match, the folder that sorts last by version is used.
                        // Last throws when the category folder is empty.
                        vendorPath = Directory.GetDirectories(Path.Combine(Settings.Default.AutoDetectionFirmwareFilesPath,
                                ContentFirmwareUpdate.FirmwareCategory))
                            .OrderBy(dir => dir, VersionNameComparer.Instance).Last();
                    }

                    // The cast throws if SelectedFirmware is another IFirmwareContent type. With no
                    // selection, the file path taken above from the newest catalog entry is used.
                    FileFirmwareUpdate.FilePath = Path.Combine(vendorPath,
                        ((FirmwareContentFile) ContentFirmwareUpdate.SelectedFirmware)?.FilePath ?? FileFirmwareUpdate.FilePath);
                }
            }
            return await _firmwareFileUpdate.Value.UpdateFirmware(FileFirmwareUpdate.FilePath, progress);
        }

        /// <summary>
        /// Chooses the source by priority: a selected catalog entry overrides any file path already
        /// set, an already set path is kept next, and only then is the highest catalog version
        /// used. When none of these applies, the path stays as it is.
        /// </summary>
        private void SelectFirmwareFilePath()
        {
            bool IsUpdatingFromSelectedConfiguration()
            {
                return ContentFirmwareUpdate?.SelectedFirmware != null;
            }

            bool IsUpdatingFromSelectedFile(string filePath)
            {
                return !string.IsNullOrEmpty(filePath);
            }

            // Reading FirmwaresDict here loads the catalog from disk if it has not been read yet.
            bool IsUpdatingFromAvailableFirmwares()
            {
                return ContentFirmwareUpdate.FirmwaresDict != null &&
                       ContentFirmwareUpdate.FirmwaresDict.Any();
            }

            void SelectFilePathFromSelectedConfiguration()
            {
                var category = ContentFirmwareUpdate.FirmwareCategory;
                var version = ContentFirmwareUpdate.SelectedVersion;
                var firmwareUpdate = FileFirmwareUpdate;
                // The cast throws InvalidCastException when the selected entry is not a
                // FirmwareContentFile.
                var fileName = ((FirmwareContentFile) ContentFirmwareUpdate?.SelectedFirmware)?.FilePath;


                // Searches every folder under the category for the file and takes the first folder
                // whose path ends with the selected version. A null file name throws. With a null
                // version or no match the file path is left as it is, for the fallback in
                // UpdateFirmware.
                var firmwareDirectory = Directory
                    .EnumerateDirectories(Path.Combine(Settings.Default.AutoDetectionFirmwareFilesPath, category),
                        "*", SearchOption.AllDirectories)
                    .Where(dir => File.Exists(Path.Combine(dir, fileName)))
                    .FirstOrDefault(dir => version != null && dir.EndsWith(version));

                if (firmwareDirectory != null)
                    firmwareUpdate.FilePath = Path.Combine(firmwareDirectory, fileName);
            }
            
            void SelectFilePathFromMaxAvailableVersion()
            {
                // Uses the highest version key, the same rule as SelectFirmwareToUpdate.
                var availableFirmware = ContentFirmwareUpdate.FirmwaresDict[ContentFirmwareUpdate.FirmwaresDict.Keys.OrderBy(key => key, VersionNameComparer.Instance).Last()]
                    .FirstOrDefault(e => e.IsChecked);
                FileFirmwareUpdate.FilePath =
                    (availableFirmware as FirmwareContentFile)?.FilePath;
            }

            if (IsUpdatingFromSelectedConfiguration())
            {
                SelectFilePathFromSelectedConfiguration();
                return;
            }

            if (IsUpdatingFromSelectedFile(FileFirmwareUpdate.FilePath))
            {
                return;
            }

            if (IsUpdatingFromAvailableFirmwares())
            {
                SelectFilePathFromMaxAvailableVersion();
            }
        }

        /// <summary>
        /// Unlike UpdateFirmware(progress), no path is resolved here. NewFirmware needs an existing
        /// file at FileFirmwareUpdate.FilePath, and AvailableFirmware needs the selected entry's
        /// own path to be an existing file; otherwise ArgumentException is thrown.
        /// </summary>
        public async Task<bool> UpdateFirmware(UpdateType updateType, IProgress<int> progress = null)
        {
            switch (updateType)
            {
                case UpdateType.NewFirmware:
                    if (string.IsNullOrWhiteSpace(FileFirmwareUpdate.FilePath) || !File.Exists(FileFirmwareUpdate.FilePath))
                    {
                        throw new ArgumentException();
                    }
                    return await _firmwareFileUpdate.Value.UpdateFirmware(FileFirmwareUpdate.FilePath, progress);
                case UpdateType.AvailableFirmware:
                    // The entry's path is checked as stored, without combining it with any
                    // category folder, so it must already lead to the file.
                    if (ContentFirmwareUpdate.SelectedFirmware == null || string.IsNullOrWhiteSpace(((FirmwareContentFile) ContentFirmwareUpdate.SelectedFirmware ).FilePath) || !File.Exists(((FirmwareContentFile) ContentFirmwareUpdate.SelectedFirmware ).FilePath))
                    {
                        throw new ArgumentException();
                    }
                    return await _firmwareFileUpdate.Value.UpdateFirmware(((FirmwareContentFile) ContentFirmwareUpdate.SelectedFirmware ).FilePath, progress);
                default:
                    throw new ArgumentException();
            }
        }

        #region IFirmwareUpdateService implementation

        /// <summary>
        /// A catalog that has already been built is not rebuilt here and keeps the device identity
        /// it read when it was created.
        /// </summary>
        public MxDeviceCommunication Communication
        {
            get { return _mxDeviceCommunication; }
            set
            {
                _mxDeviceCommunication = value;
                // A file updater already built is handed the new link as well.
                if (_firmwareFileUpdate.IsValueCreated) _firmwareFileUpdate.Value.Communication = value;
            }
        }

        public string Name => "Update";

        public string UpdateInfoMessage => Resources.ConfigurationProtocol_FirmwareUpdateConfirmationInfo;

        /// <summary>
        /// Starts as the localized default and can be replaced by callers.
        /// </summary>
        public string UpdateFinalMessage { get; set; } = Resources.ConfigurationProtocol_FirmwareUpdateFinalMessage;

        public IEnumerable<AdditionalUpdateServiceCommand> AdditionalCommands { get; private set; }

        public IFirmwareFileUpdate FileFirmwareUpdate => _firmwareFileUpdate.Value;

        public IFirmwareContentUpdate ContentFirmwareUpdate
            => _firmwareContentUpdateLocal.Value;

        public bool IsUpdateProgressReportable => true;

        #endregion

        #endregion

        #region Private implementation

        #region Deserialization

        /// <summary>
        /// DataContract deserialization skips the constructor, so the lazies and the command list
        /// are recreated here; until then they are null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Initialize();
        }
        #endregion

        #region PreUpdate

        /// <summary>
        /// Encrypts the ASCII restart text with the link's password using no padding and writes it
        /// to RestartMessageAddress; the master is released even if the write fails.
        /// </summary>
        private async Task SendRestartMessage()
        {
            try
            {
                var master = await _mxDeviceCommunication.GetModbusMaster();
                var encryptedData = CryptoHelper.Encrypt(Encoding.ASCII.GetBytes(RestartMessage), _mxDeviceCommunication.Password ?? "", PaddingMode.None);
                await master.WriteCryptedFileAsync(_mxDeviceCommunication.ModbusAddress, RestartMessageAddress,
                    encryptedData);
            }
            finally
            {
                _mxDeviceCommunication.ReleaseModbusMaster();
            }
        }
        #endregion
            
        #region Other

        /// <summary>
        /// The factories read _mxDeviceCommunication when they are first invoked, not when they are
        /// set up here, so a link assigned through Communication before first use is the one the
        /// helpers get. The catalog takes the device's display name, inner name and algorithm
        /// identity from that link.
        /// </summary>
        private void Initialize()
        {
            AdditionalCommands = new List<AdditionalUpdateServiceCommand>();
            _firmwareFileUpdate =  new Lazy<FirmwareFileUpdate>( () => { return new FirmwareFileUpdate(_mxDeviceCommunication, new FirmwareLoaderService(_mxDeviceCommunication.GetCommunicationSettings())); });
            _firmwareContentUpdateLocal = new Lazy<FirmwareContentUpdateLocal>(() => new FirmwareContentUpdateLocal(_mxDeviceCommunication.CurrentDevice.DeviceName,
                _mxDeviceCommunication.DeviceInnerName,
                _mxDeviceCommunication.AlgorithmGroup,
                _mxDeviceCommunication.AlgorithmNumber));
        }
        #endregion



        #endregion
    }
}
