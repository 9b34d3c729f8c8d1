/*
 * Decides whether a newer firmware package is available for a device, either in the remote package
 * repository or among packages already unpacked on disk. Devices whose communication carries both
 * an algorithm group and number are looked up under root\group\group.number. Other devices have
 * their display name mapped to a package id through a device-matching list, fetched on first need,
 * and are searched by that id under any title folder. In both cases the newest version folder
 * supplies a nupkg that gives the version and a firmware file that becomes PackagePath, and
 * VersionChecker decides whether it is offered.
 */
using Configurer.CommonObjects;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.DataParsers;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Firmware;
using Configurer.CommonObjects.ProjectClasses;
using Configurer.CommonObjects.Services.FirmwareServices;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using NuGet;
using LocalPackage = Configurer.CommonObjects.Firmware.LocalPackage;
using Jalmenex;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис обновления прошивки
    /// </summary>
    [DataContract(IsReference = true)]
    public class FirmwareAutoUpdateService : IFirmwareAutoUpdateService, IDeviceService, ICommunicationRequiredService
    {
        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        public FirmwareAutoUpdateService(MxDeviceCommunication mxDeviceCommunication)
        {
            // Kept in the serialized field behind the Communication property.
            _mxDeviceCommunication = mxDeviceCommunication;
        }

        #endregion
        
        #region Private properties

        /// <summary>
        /// Replaced by a fresh repository on every remote query, in GetPackageToDownload and in
        /// DownloadDeviceMatchingPackage.
        /// </summary>
        private IPackageRepository PackageRepository { get; set; }

        #endregion

        #region Constants
        /// <summary>
        /// Расширение файла файла прошивки
        /// </summary>
        private const string BuiltInFirmwareFileExtension = "fw";

        /// <summary>
        /// Расширение файла пакета прошивки
        /// </summary>
        private const string NugetPackageFileExtension = "nupkg";

        #endregion

        #region Services

        /// <summary>
        /// Выполняет поиск и возвращает последний пакет для скачивания
        /// </summary>
        /// <param name="deviceName">Имя УСО</param>
        /// <param name="version">Версия</param>
        public async Task<IPackage> GetPackageToDownload(string deviceName, string version)
        {
            try
            {
                // A new repository is fetched on each call rather than reusing the previous one.
                PackageRepository = FirmwarePackageRepositoryFactory.GetInstance(string.Empty);

                // Task.Run keeps the blocking repository query off the caller's thread. Ids are
                // compared with case after upper-casing the device name, so name "abc" matches id
                // "ABC" but not "Abc".
                var packages = await Task.Run(() => PackageRepository.GetPackages().Where(package => package.Id == deviceName.ToUpperInvariant() && package.IsLatestVersion).ToList());

                if (packages == null || !packages.Any())
                {
                    return null;
                }

                // Version.Parse throws on text such as "1.2-beta", and so does a non-numeric
                // version argument; the catch blocks below turn either into null.
                var currentVersion = Version.Parse(packages.FirstOrDefault()?.Version.ToString());

                // The package is returned only when VersionChecker.IsCurrentVersionEqualOrHigher,
                // called with the repository version first and the given version second, returns
                // false.
                return VersionChecker.IsCurrentVersionEqualOrHigher(currentVersion, Version.Parse(version)) ? null : packages.FirstOrDefault();
            }
            catch (WebException)
            {
                // Network errors and every other failure give the same null as "nothing to
                // download".
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Получает соответствующий пакет для обновления
        /// </summary>
        /// <param name="device">Устройство</param>
        public async Task<IPackage> GetPackageToUpdate(Device device)
        {
            // The communication is cast to MxDeviceCommunication for the branch test. Another
            // communication type yields null there, and the test then throws instead of returning
            // a package.
            return IsAlgorithmSupportedByDevice(device.DeviceCommunication as MxDeviceCommunication)
                ? GetPackageToUpdateForSupportedAlgorithmDevice(device)
                : await GetPackageToUpdateForNonSupportedAlgorithmDevice(device);
        }

        private static bool IsAlgorithmSupportedByDevice(MxDeviceCommunication communication)
        {
            // Both values must be non-empty; a device with only one of them takes the name-based
            // path.
            return !string.IsNullOrEmpty(communication.AlgorithmGroup) && !string.IsNullOrEmpty(communication.AlgorithmNumber);
        }

        private static IPackage GetPackageToUpdateForSupportedAlgorithmDevice(Device device)
        {
            var deviceCommunication = device.DeviceCommunication as MxDeviceCommunication;

            if (deviceCommunication == null)
            {
                return null;
            }

            var deviceGroup = deviceCommunication.AlgorithmGroup;
            var deviceModification = deviceCommunication.AlgorithmNumber;
            var deviceVersion = deviceCommunication.Version;

            // Both roots must hold a group.number folder for the device; GetDeviceDirectory
            // creates a missing root, but a missing folder still ends in null here.
            var deviceFirmwareFilePath = GetDeviceDirectory(Jalmenex.Configuration.Default.AutoDetectionFirmwareFilesPath, deviceGroup, deviceModification);
            var deviceFirmwareConfigPath = GetDeviceDirectory(Jalmenex.Configuration.Default.AutoDetectionDevicesConfigurationPath, deviceGroup, deviceModification);

            if (string.IsNullOrEmpty(deviceFirmwareFilePath) || string.IsNullOrEmpty(deviceFirmwareConfigPath))
            {
                return null;
            }

            // A device folder with no version subfolders offers nothing.
            if (!Directory.EnumerateDirectories(deviceFirmwareFilePath).Any() || !Directory.EnumerateDirectories(deviceFirmwareConfigPath).Any())
            {
                return null;
            }

            // The newest folder is chosen by version order, so "1.10" sorts after "1.9".
            var lastFirmwareFilesFolderPath = Directory.GetDirectories(deviceFirmwareFilePath).OrderBy(dir => dir, VersionNameComparer.Instance).Last();

            // The first file whose own name contains the modification text is taken; the nupkg,
            // whose name holds the number as well, is not.
            var devicePackagePath = Directory.GetFiles(lastFirmwareFilesFolderPath).FirstOrDefault(file => Path.GetFileName(file).Contains(deviceModification) && !file.EndsWith($".{NugetPackageFileExtension}"));
            // The nupkg supplies the package metadata and version, while PackagePath points at the
            // firmware file that is actually used.
            var devicePackageNupkgPath = Directory.GetFiles(lastFirmwareFilesFolderPath).FirstOrDefault(file => file.EndsWith($".{NugetPackageFileExtension}"));

            if (string.IsNullOrEmpty(devicePackagePath) || string.IsNullOrEmpty(devicePackageNupkgPath))
            {
                return null;
            }

            var localPackage = new LocalPackage(devicePackageNupkgPath)
            {
                PackagePath = devicePackagePath
            };

            // A nupkg version that Version.Parse cannot read throws, and nothing in this method
            // catches it.
            var currentVersion = Version.Parse(localPackage.Version.ToString());

            // A device version that is not in dotted numeric form offers nothing, as on the download path.
            var isVersionEqualOrHigher = !Version.TryParse(deviceVersion, out var parsedDeviceVersion) || VersionChecker.IsCurrentVersionEqualOrHigher(currentVersion, parsedDeviceVersion);

            return isVersionEqualOrHigher ? null : localPackage;
        }

        /// <summary>
        /// Example: group "12" and number "3" resolve to root\12\12.3 when both folders exist.
        /// </summary>
        private static string GetDeviceDirectory(string rootDirectoryPath, string deviceGroup, string deviceModification)
        {
            // The char '.' is concatenated as text, giving "12.3" rather than a numeric sum.
            var deviceGroupNum = deviceGroup + '.' + deviceModification;

            if (!Directory.Exists(rootDirectoryPath))
            {
                Directory.CreateDirectory(rootDirectoryPath);
            }

            // Matches the folder named as the group, ignoring case, so group "1" does not match a
            // folder named "12".
            var groupDirectoryPath = Directory.EnumerateDirectories(rootDirectoryPath).FirstOrDefault(dir => string.Equals(Path.GetFileName(dir), deviceGroup, StringComparison.InvariantCultureIgnoreCase));

            if (string.IsNullOrEmpty(groupDirectoryPath))
            {
                return null;
            }

            // Returns null when no subfolder is named "group.number", and callers treat that the
            // same as a missing device.
            return Directory.EnumerateDirectories(groupDirectoryPath).FirstOrDefault(dir => string.Equals(Path.GetFileName(dir), deviceGroupNum, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Used for devices without algorithm data: the device name is mapped to a package id, and
        /// that id is searched for under every title folder.
        /// </summary>
        private async Task<IPackage> GetPackageToUpdateForNonSupportedAlgorithmDevice(Device device)
        {
            var packageId = await GetPackageIdByDeviceName(device.DeviceName);

            // A name that maps to no id ends the search with null.
            if (string.IsNullOrEmpty(packageId))
            {
                return null;
            }

            // Creates the root so the enumeration below does not throw on a fresh install.
            if (!Directory.Exists(Jalmenex.Configuration.Default.AutoDetectionFirmwareFilesPath))
            {
                Directory.CreateDirectory(Jalmenex.Configuration.Default.AutoDetectionFirmwareFilesPath);
            }

            // Searches every title folder for a device folder named as the id, with case. The
            // first hit decides the result, and later folders are not tried.
            foreach (var directory in Directory.EnumerateDirectories(Jalmenex.Configuration.Default.AutoDetectionFirmwareFilesPath))
            {
                var devicePath = Directory.EnumerateDirectories(directory).FirstOrDefault(dir => Path.GetFileName(dir) == packageId);

                if (!string.IsNullOrEmpty(devicePath))
                {
                    // A matching device folder that is empty gives null at once.
                    if (!Directory.EnumerateDirectories(devicePath).Any())
                    {
                        return null;
                    }

                    var lastFolderPath = Directory.GetDirectories(devicePath).OrderBy(dir => dir, VersionNameComparer.Instance).Last();

                    // Unlike the algorithm branch, the firmware file is picked by ".fw" in its
                    // path rather than by the modification number.
                    var deviceFwPackagePath = Directory.GetFiles(lastFolderPath).FirstOrDefault(file => file.Contains($".{BuiltInFirmwareFileExtension}"));
                    var devicePackageNupkgPath = Directory.GetFiles(lastFolderPath).FirstOrDefault(file => file.EndsWith($".{NugetPackageFileExtension}"));

                    if (string.IsNullOrEmpty(deviceFwPackagePath) || string.IsNullOrEmpty(devicePackageNupkgPath))
                    {
                        return null;
                    }

                    var localPackage = new LocalPackage(devicePackageNupkgPath)
                    {
                        PackagePath = deviceFwPackagePath
                    };

                    // A device version that Version.TryParse rejects gives null. Otherwise the
                    // same VersionChecker test as the other paths decides, and a false result
                    // returns the local package.
                    return Version.TryParse(device.DeviceCommunication.Version, out var deviceVersion) && !VersionChecker.IsCurrentVersionEqualOrHigher(Version.Parse(localPackage.Version.ToString()), deviceVersion) ? localPackage : null;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Возвращает информацию об устройстве
        /// </summary>
        /// <param name="device">Устройство</param>
        public async Task<DeviceInfoData> GetDeviceInfo(Device device)
        {
            // Algorithm devices report "group.number" as the number and the group as the name; for
            // example group "12" and number "3" give "12.3" and "12".
            if (IsAlgorithmSupportedByDevice(device.DeviceCommunication as MxDeviceCommunication))
            {
                var number = ((MxDeviceCommunication) device.DeviceCommunication).AlgorithmGroup + "." + ((MxDeviceCommunication) device.DeviceCommunication).AlgorithmNumber;
                var name = ((MxDeviceCommunication) device.DeviceCommunication).AlgorithmGroup;

                return new DeviceInfoData(number, device.DeviceCommunication.Version, name);
            }

            // The mapped id serves as both number and name. It is null when the name is not in a
            // non-empty list, and the device name itself when the lookup fails.
            var packageId = await GetPackageIdByDeviceName(device.DeviceName);

            return new DeviceInfoData(packageId, device.DeviceCommunication.Version, packageId);
        }

        /// <summary>
        /// Maps a localized display name to a package id. The in-memory list is used when it has
        /// entries; otherwise the matching file is read from disk, and the package is downloaded
        /// first if its folder is missing or empty.
        /// </summary>
        private async Task<string> GetPackageIdByDeviceName(string deviceName)
        {
            try
            {
                string packageId;
                // When the in-memory list has entries, an unknown name gives null, not the device
                // name.
                if (DevicesMatchingParser.DevicesNames != null && DevicesMatchingParser.DevicesNames.Count > 0)
                {
                    packageId = DevicesMatchingParser.DevicesNames.Where(name => name.LocalizedName == deviceName).Select(name => name.Name).FirstOrDefault();
                }
                else
                {
                    var devicesMatchingPackagePath = Path.Combine(Jalmenex.Configuration.Default.ProgramDataPath, Jalmenex.Configuration.Default.AppDataPath, Resources.FirmwareAutoUpdate_DevicesMatching);

                    if (!Directory.Exists(devicesMatchingPackagePath) || !Directory.EnumerateDirectories(devicesMatchingPackagePath).Any())
                    {
                        // Download failures are swallowed inside, so the folder checks below
                        // decide what happens next.
                        await DownloadDeviceMatchingPackage();
                    }

                    if (!Directory.Exists(devicesMatchingPackagePath))
                    {
                        // When no matching list can be found, the device name itself is used as
                        // the package id.
                        return deviceName;
                    }

                    var devicesMatchingPackageVersions = Directory.GetDirectories(devicesMatchingPackagePath);

                    if (!devicesMatchingPackageVersions.Any())
                    {
                        return deviceName;
                    }

                    // Reads the first file, in the newest version folder, whose name contains
                    // "ru". A null path ends in the catch.
                    packageId = DevicesMatchingParser.GetDevicesDeviceLocalizedNames(
                            Directory.EnumerateFiles(Directory.GetDirectories(devicesMatchingPackagePath).OrderBy(dir => dir, VersionNameComparer.Instance).Last()).FirstOrDefault(filePath => Path.GetFileName(filePath).Contains("ru")))
                        .Where(name => name.LocalizedName == deviceName).Select(name => name.Name).FirstOrDefault();
                }

                // Null here means the list was read but has no entry whose localized name equals
                // the device name exactly.
                return packageId;
            }
            catch (Exception)
            {
                // Any failure, including a missing "ru" file, falls back to the device name as the
                // id.
                return deviceName;
            }
        }

        /// <summary>
        /// Installs the latest device-matching package into the same folder
        /// GetPackageIdByDeviceName reads. Every exception is swallowed, so a failed download shows
        /// up only as the folder staying missing or empty.
        /// </summary>
        private async Task DownloadDeviceMatchingPackage()
        {
            try
            {
                PackageRepository = FirmwarePackageRepositoryFactory.GetInstance(string.Empty);
                var packages = await Task.Run(() => PackageRepository.GetPackages().Where(package => package.IsLatestVersion && package.Id == Resources.FirmwareAutoUpdate_DevicesMatching).ToList());

                if (packages == null || !packages.Any())
                {
                    return;
                }

                var installPath = Path.Combine(Jalmenex.Configuration.Default.ProgramDataPath, Jalmenex.Configuration.Default.AppDataPath, Resources.FirmwareAutoUpdate_DevicesMatching);

                var packageManager = new PackageManager(PackageRepository, installPath);
                // The Any check above ensures FirstOrDefault returns a package here.
                packageManager.InstallPackage(packages.FirstOrDefault()?.Id, packages.FirstOrDefault()?.Version);
            }
            catch (WebException)
            {
                // ignored
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion
        
        #region Implementation of IDeviceService

        /// <summary>
        /// Уникальное имя сервиса
        /// </summary>
        public string Name
        {
            // Fixed service name, independent of the instance.
            get { return "FirmwareAutoUpdateService"; }
        }

        /// <summary>
        /// Communication сервиса
        /// </summary>
        [DataMember]
        private MxDeviceCommunication _mxDeviceCommunication;

        /// <summary>
        /// Communication сервиса
        /// </summary>
        public MxDeviceCommunication Communication
        {
            // The property exposes the serialized field, so a value set here is what gets
            // serialized.
            get { return _mxDeviceCommunication; }

            set { _mxDeviceCommunication = value; }
        }
        #endregion
    }
}
