/*
 * Builds, from folders on the local disk, a catalog of the firmware versions that can be installed
 * on one device, and tracks which version and firmware entry are chosen. Both catalogs are lazy.
 * The firmware dictionary maps a version string to its firmware entries, the package dictionary
 * maps a package version to a NuGet package file, and neither reads the disk until it is first
 * used. Devices with an algorithm group are looked up under the local configs path through JSON
 * descriptions; all others are looked up under the firmware files path by their invariant name.
 * SelectFirmwareToUpdate or ChangeSelectedFirmwareToUpdate must run before SelectedVersion and
 * SelectedFirmware hold anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Configurer.CommonObjects.DataParsers;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Firmware;
using Configurer.CommonObjects.Services.FirmwareServices;
using NuGet;
using CommonMxCommunication.Helpers;
using Jalmenex.Configuration;
using Settings = Jalmenex.Configuration.Settings;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис обновления прошивки.
    /// Обновления берутся с локального диска
    /// </summary>
    [DataContract(IsReference = true)]
    public class FirmwareContentUpdateLocal : IFirmwareContentUpdate
    {
        #region Private constants

        private const string FirmwareFileExtension = "fw";
        private const string NugetPackageFileExtension = "nupkg";
        private const string FirmwarePathFileExtension = "json";

        #endregion

        #region Private fields

        /// <summary>
        /// Only these four identity fields are serialized; the lazy catalogs and the current
        /// selection are left out, so they must be rebuilt or chosen again after deserialization.
        /// </summary>
        [DataMember] private readonly string _deviceName;
        [DataMember] private readonly string _deviceInnerName;
        [DataMember] private readonly string _algorithmGroup;
        [DataMember] private readonly string _algorithmNumber;
        /// <summary>
        /// Keyed by version string, e.g. "1.2"; each list holds that version's firmware entries,
        /// and the first one with IsChecked set is the one that gets selected.
        /// </summary>
        private Lazy<Dictionary<string, List<IFirmwareContent>>> _firmwaresDict;
        private Lazy<Dictionary<string, IPackage>> _packagesDict;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the device identity and only sets up the lazy catalogs, so construction does no
        /// disk access.
        /// </summary>
        internal FirmwareContentUpdateLocal(string displayedDeviceName, string deviceInnerName, string algorithmGroup,
            string algorithmNumber)
        {
            _deviceName = displayedDeviceName;
            _deviceInnerName = deviceInnerName;
            _algorithmGroup = algorithmGroup;
            _algorithmNumber = algorithmNumber;
            InitializeFirmwareCollection();
            InitializePackagesCollection();
        }

        #endregion

        #region Public properties, indexers

        public Dictionary<string, List<IFirmwareContent>> FirmwaresDict => _firmwaresDict.Value;

        public Dictionary<string, IPackage> PackagesDict => _packagesDict.Value;

        public IFirmwareContent SelectedFirmware { get; set; }

        internal string DisplayedDeviceName => _deviceName;

        public string FirmwareCategory { get; set; }

        public string SelectedVersion { get; set; }

        /// <summary>
        /// An empty or null algorithm group selects the lookup by invariant device name instead of
        /// the JSON configs.
        /// </summary>
        private bool IsAlgorithmSupportedByDevice() => !string.IsNullOrEmpty(_algorithmGroup);

        #endregion

        #region Public Interfaces implementation

        /// <summary>
        /// Picks the key equal to the string form of the device's normalized version, or else the
        /// highest key in the catalog. In both cases SelectedFirmware is the first checked entry of
        /// that version, or null when none is checked. Reading FirmwaresDict here loads the catalog
        /// from disk if it has not been read yet.
        /// </summary>
        public void SelectFirmwareToUpdate(DeviceInfoData deviceInfoData)
        {
            FirmwareCategory = deviceInfoData.Category;

            var deviceVersion = VersionChecker.Normalize(deviceInfoData.Version);

            if (FirmwaresDict.ContainsKey(deviceVersion.ToString()))
            {
                SelectedVersion = deviceVersion.ToString();
                SelectedFirmware =
                    FirmwaresDict[deviceVersion.ToString()].FirstOrDefault(e => e.IsChecked);
                return;
            }

            // The keys are compared as versions, so "10.0" sorts above "9.0". An empty dictionary
            // throws InvalidOperationException here.
            var maxAvailableVersion = FirmwaresDict.Keys.OrderBy(key => key, VersionNameComparer.Instance).Last();
            SelectedVersion = maxAvailableVersion;
            SelectedFirmware = FirmwaresDict[maxAvailableVersion].FirstOrDefault(e => e.IsChecked);
        }

        /// <summary>
        /// Sets both values as given, with no check that the version is a key or that the entry
        /// belongs to it.
        /// </summary>
        public void ChangeSelectedFirmwareToUpdate(IFirmwareContent selectedFirmware, string version)
        {
            SelectedFirmware = selectedFirmware;
            SelectedVersion = version;
        }

        #endregion

        #region Private implementation

        #region Deserialization

        /// <summary>
        /// DataContract deserialization does not run the constructor, so without this rebuild both
        /// lazy catalogs would stay null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            InitializeFirmwareCollection();
            InitializePackagesCollection();
        }

        #endregion

        #region FirmwaresDict

        /// <summary>
        /// Deferred so that the disk, and the invariant-name lookup for devices without an
        /// algorithm group, are read only when FirmwaresDict is first used.
        /// </summary>
        private void InitializeFirmwareCollection()
        {
            _firmwaresDict = new Lazy<Dictionary<string, List<IFirmwareContent>>>(() =>
            {
                return IsAlgorithmSupportedByDevice()
                    ? InitializeForSupportedAlgorithmDevice()
                    : InitializeForNonSupportedAlgorithmDevice(GetInvariantCultureDeviceName(_deviceName));
            });
        }

        /// <summary>
        /// Looks for the folder &lt;configs&gt;/&lt;group&gt;/&lt;group&gt;.&lt;number&gt;; e.g.
        /// group "A" and number "3" give &lt;configs&gt;/A/A.3. Returns an empty catalog when
        /// either folder is missing.
        /// </summary>
        private Dictionary<string, List<IFirmwareContent>> InitializeForSupportedAlgorithmDevice()
        {
            var firmwaresDict = new Dictionary<string, List<IFirmwareContent>>();

            string algorithmGroupDir =
                Path.Combine(Settings.Default.AutoDetectionFirmwareLocalConfigsPath, _algorithmGroup);

            if (!Directory.Exists(algorithmGroupDir))
            {
                return firmwaresDict;
            }

            string deviceModification = $"{_algorithmGroup}.{_algorithmNumber}";

            string deviceDirectory = Path.Combine(algorithmGroupDir, deviceModification);

            if (!Directory.Exists(deviceDirectory))
            {
                return firmwaresDict;
            }

            return InitializeForGivenDeviceModification(deviceModification, deviceDirectory);
        }

        /// <summary>
        /// Each subfolder that holds a file named &lt;inner
        /// name&gt;.&lt;group&gt;.&lt;number&gt;.json adds one version; subfolders without that
        /// file are skipped.
        /// </summary>
        private Dictionary<string, List<IFirmwareContent>> InitializeForGivenDeviceModification(
            string deviceModification, string deviceDirectory)
        {
            var firmwaresDict = new Dictionary<string, List<IFirmwareContent>>();
            string jsonFileName = $"{_deviceInnerName}.{_algorithmGroup}.{_algorithmNumber}.{FirmwarePathFileExtension}";

            foreach (var subdir in Directory.EnumerateDirectories(deviceDirectory))
            {
                string jsonPath = Path.Combine(subdir, jsonFileName);
                if (File.Exists(jsonPath))
                {
                    // The version is the folder name after the modification and its dot; e.g.
                    // folder "A.3.1.2" with modification "A.3" gives "1.2".
                    var version = subdir.Split(Path.DirectorySeparatorChar).Last().Substring(deviceModification.Length + 1);
                    using (FileStream stream = new FileStream(jsonPath, FileMode.Open, FileAccess.Read))
                    {
                        // The JSON holds a list whose items are read as FirmwareContentFile, the
                        // known types given to the serializer.
                        var contents = new DataContractJsonSerializer(typeof(List<IFirmwareContent>), new List<Type>
                            {
                                typeof(FirmwareContentFile), typeof(List<FirmwareContentFile>)
                            })
                            .ReadObject(stream) as List<IFirmwareContent>;
                        firmwaresDict.Add(version, contents);
                    }
                }
            }

            return firmwaresDict;
        }

        /// <summary>
        /// Walks &lt;files path&gt;/&lt;vendor&gt;/&lt;device name&gt;/&lt;version folder&gt; and
        /// adds one entry per version folder, pointing at its first file whose path contains ".fw".
        /// The same version found under two vendors makes Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, List<IFirmwareContent>> InitializeForNonSupportedAlgorithmDevice(string deviceName)
        {
            var firmwaresDict = new Dictionary<string, List<IFirmwareContent>>();

            foreach (var vendorPath in Directory.EnumerateDirectories(Settings.Default.AutoDetectionFirmwareFilesPath))
            {
                // Takes the first folder named as the device, ignoring case, so a shorter name does
                // not match a longer device's folder, and a name missing from the matching list
                // (null) matches none.
                var devicePath =
                    Directory.EnumerateDirectories(vendorPath)
                        .FirstOrDefault(dir => string.Equals(Path.GetFileName(dir), deviceName, StringComparison.OrdinalIgnoreCase));

                if (string.IsNullOrEmpty(devicePath))
                {
                    continue;
                }

                var versionDirectories =
                    Directory.EnumerateDirectories(devicePath).OrderBy(dir => dir);
                foreach (var versionDirectory in versionDirectories)
                {
                    var deviceFirmwarePath =
                        Directory.GetFiles(versionDirectory).FirstOrDefault(file => file.Contains($".{FirmwareFileExtension}"));
                    // The version is the folder name with every "<device name>." removed; e.g.
                    // "Dev.2.0" for device "Dev" gives "2.0".
                    var firmwareVersion = versionDirectory.Split(Path.DirectorySeparatorChar).Last().Replace(deviceName + ".", "");
                    firmwaresDict.Add(firmwareVersion, new List<IFirmwareContent>
                    {
                        new FirmwareContentFile(DisplayedDeviceName, deviceFirmwarePath, true)
                    });
                }
            }

            return firmwaresDict;
        }

        #endregion

        #region PackageDict

        /// <summary>
        /// Scans folders the same way as the non-algorithm firmware lookup, but matches them by
        /// package id; each version folder contributes its first ".nupkg" file, and folders without
        /// one are skipped.
        /// </summary>
        private void InitializePackagesCollection()
        {
            _packagesDict = new Lazy<Dictionary<string, IPackage>>(() =>
            {
                var packagesDict = new Dictionary<string, IPackage>();
                // An empty or null id, such as an algorithm group without a number or a device
                // name with no invariant match, leaves the catalog empty without scanning.
                var packageId = GetPackageIdForDevice();

                if (string.IsNullOrEmpty(packageId))
                {
                    return packagesDict;
                }

                foreach (var vendorPath in Directory.EnumerateDirectories(Settings.Default.AutoDetectionFirmwareFilesPath))
                {
                    var devicePath =
                        Directory.EnumerateDirectories(vendorPath)
                            .FirstOrDefault(dir => string.Equals(Path.GetFileName(dir), packageId, StringComparison.OrdinalIgnoreCase));

                    if (string.IsNullOrEmpty(devicePath))
                    {
                        continue;
                    }

                    var versionDirectories =
                        Directory.EnumerateDirectories(devicePath).OrderBy(dir => dir);
                    foreach (var versionDirectory in versionDirectories)
                    {
                        var packageFilePath =
                            Directory.GetFiles(versionDirectory)
                                .FirstOrDefault(file => file.Contains($".{NugetPackageFileExtension}"));
                        if (string.IsNullOrEmpty(packageFilePath))
                        {
                            continue;
                        }

                        var package = new Configurer.CommonObjects.Firmware.LocalPackage(packageFilePath);
                        // Keyed by the version read from the package itself, not by the folder
                        // name; two package files with the same version make Add throw
                        // ArgumentException.
                        packagesDict.Add(package.Version.ToString(), package);
                    }
                }

                return packagesDict;
            });
        }

        /// <summary>
        /// With an algorithm group the id is &lt;group&gt;.&lt;number&gt;, e.g. "A.3"; otherwise it
        /// is the invariant device name.
        /// </summary>
        private string GetPackageIdForDevice()
        {
            if (IsAlgorithmSupportedByDevice())
            {
                if (string.IsNullOrEmpty(_algorithmNumber))
                {
                    return string.Empty;
                }

                return $"{_algorithmGroup}.{_algorithmNumber}";
            }

            return GetInvariantCultureDeviceName(_deviceName);
        }

        /// <summary>
        /// Maps a localized display name to the invariant name used for folder names. The in-memory
        /// matching list is used when it is loaded; otherwise the matching file is read from disk.
        /// Returns null when no entry matches, and returns the input unchanged when the matching
        /// folder has no subfolders.
        /// </summary>
        private static string GetInvariantCultureDeviceName(string deviceName)
        {
            string foundInvariantDeviceName;

            if (DevicesMatchingParser.DevicesNames != null)
            {
                foundInvariantDeviceName =
                    DevicesMatchingParser.DevicesNames
                        .Where(name => name.LocalizedName == deviceName)
                        .Select(name => name.Name)
                        .FirstOrDefault();
            }
            else
            {
                var localNames = Directory.GetDirectories(
                    Path.Combine(Settings.Default.ProgramDataPath, Settings.Default.AppDataPath,
                        Resources.FirmwareAutoUpdate_DevicesMatching));

                if (!localNames.Any())
                {
                    return deviceName;
                }

                var dirs = localNames.OrderBy(dir => dir, VersionNameComparer.Instance);
                // The folder that sorts last by version is taken as newest, and the first file
                // whose name contains "ru" is read.
                var filePath = Directory.EnumerateFiles(dirs.Last()).FirstOrDefault(file => Path.GetFileName(file).Contains("ru"));

                var deviceLocalizedNames = DevicesMatchingParser.GetDevicesDeviceLocalizedNames(filePath);
                foundInvariantDeviceName =
                    deviceLocalizedNames
                        .Where(name => name.LocalizedName == deviceName)
                        .Select(name => name.Name)
                        .FirstOrDefault();
            }

            return foundInvariantDeviceName;
        }

        #endregion

        #endregion
    }
}
