/*
 * Scans two folder trees named in the Default settings, one of configuration files and one of
 * firmware files, and turns matching files into FileDeviceConfiguration entries. Both trees use
 * the layout root/catalog/device/version/file. The catalog folder gives the group, the device
 * folder gives the sub-catalog, and catalogs or devices without subfolders are skipped.
 * Configuration files come from every version folder and carry metadata on their second line.
 * Firmware files come only from the newest version folder and carry none. A file that fails to
 * parse is logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Jalmenex.Configuration;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Interfaces;
using Jalmenex.Configurer.Localization.Properties;
using Jalmenex.Common.Tools.Logging;
using CommonMxCommunication.Helpers;

namespace CommonMxCommunication.InfrastructureLayer.Details.Services
{
    public sealed class DiscoverConfigurationsService
    {
        /// <summary>
        /// Both extensions are checked as a plain, case-sensitive suffix of the full path, with no
        /// leading dot.
        /// </summary>
        private const string ConfigFileExtension = "owencfg";
        private const string FirmwareFileExtension = "fw";

        public IEnumerable<IDeviceConfiguration> DiscoverConfigurations()
        {
            var configurationsFromConfigFiles = DiscoverConfigurationsByConfigFiles();
            // The Id comparison ignores case, so a firmware entry with Id "abc" is dropped when a
            // configuration entry has "ABC". The filter is deferred and checks the configuration
            // list once per firmware entry each time the result is enumerated.
            var configurationsFromFirmwareFiles = DiscoverConfigurationsByFirmwareFiles()
                .Where(conf => !configurationsFromConfigFiles.Any(item => string.Equals(item.Id, conf.Id, StringComparison.CurrentCultureIgnoreCase)));
            return configurationsFromConfigFiles.Concat(configurationsFromFirmwareFiles);
        }

        private IEnumerable<IDeviceConfiguration> DiscoverConfigurationsByConfigFiles()
        {
            // A missing root yields an empty result rather than an exception, and then no firmware
            // entry is filtered out.
            if (!Directory.Exists(Default.AutoDetectionDevicesConfigurationPath))
                return  Enumerable.Empty<IDeviceConfiguration>();
            return DiscoverConfigurationsByConfigFilesForProtocol(Default.AutoDetectionDevicesConfigurationPath);
        }
 
        private IEnumerable<IDeviceConfiguration> DiscoverConfigurationsByConfigFilesForProtocol(string protocolConfigurationsPath)
        {
            var deviceConfigurations = new List<IDeviceConfiguration>();
            // Each subfolder of the root is a catalog. A catalog with no subfolders has no device
            // folders and is skipped before its group is looked up.
            foreach (var catalog in Directory.GetDirectories(protocolConfigurationsPath))
            {
                if (!Directory.EnumerateDirectories(catalog).Any()) continue;
                var group = GetDeviceGroup(catalog);
                deviceConfigurations.AddRange(DiscoverDeviceConfigurationsByConfigFilesInCatalog(catalog, group));
            }
            return deviceConfigurations;
        }

        private static string GetDeviceGroup(string catalog)
        {
            try
            {
                // Reads the resource key "GroupName" plus the catalog folder name, so a folder
                // "Sensors" reads key "GroupNameSensors". A missing key, or a lookup that throws,
                // falls back to the folder name itself.
                return Resources.ResourceManager.GetString(Path.GetFileName("GroupName" + Path.GetFileName(catalog))) ?? Path.GetFileName(catalog);
            }
            catch (Exception)
            {
                return Path.GetFileName(catalog);
            }
        }
        
        private IEnumerable<IDeviceConfiguration> DiscoverDeviceConfigurationsByConfigFilesInCatalog(string catalog, string group)
        {
            var deviceConfigurations = new List<IDeviceConfiguration>();
            foreach (var directory in Directory.GetDirectories(catalog))
            {
                // Device folders without version subfolders are skipped. Every version folder of a
                // device is scanned, so each version can add its own entries.
                if (!Directory.EnumerateDirectories(directory).Any()) continue;
                foreach (var versionDirectory in Directory.EnumerateDirectories(directory))
                    deviceConfigurations.AddRange(Directory.GetFiles(versionDirectory)
                        .Select(fileName => DiscoverDeviceConfigurationByConfigFile(directory, fileName, group))
                        .Where(deviceConfiguration => deviceConfiguration != null));
            }
            return deviceConfigurations;
        }

        private IDeviceConfiguration DiscoverDeviceConfigurationByConfigFile(string deviceDirectory, string fileName, string group)
        {
            // Files with other names yield null, which the caller's Where drops.
            if (!fileName.EndsWith(ConfigFileExtension))
                return null;
            try
            {
                return CreateFileDeviceConfigurationByConfigFile(deviceDirectory, fileName, group);
            }
            catch (Exception ex)
            {
                // Если в процессе распарсивания файла случились проблемы
                JalmenexLogging.LogErrorException(typeof(DiscoverConfigurationsService),
                    nameof(DiscoverDeviceConfigurationByConfigFile), fileName, ex);
                // Returning null after logging keeps one unreadable file from stopping the scan of
                // the others.
                return null;
            }
        }

        private static FileDeviceConfiguration CreateFileDeviceConfigurationByConfigFile(string deviceDirectory, string fileName,
            string group)
        {
            ReadMetaData(fileName, out Guid uniqueId, out string name, out string version, out string targetFilePath,
                out string hash);
            // The sub-catalog is the last segment of the device folder path, and the metadata Path
            // is resolved against the configuration file's own folder. For
            // root/Cat/Dev/1.0/a.owencfg with Path="a.bin", the entry points to
            // root/Cat/Dev/1.0/a.bin with sub-catalog "Dev". An absolute Path is kept as is by
            // Path.Combine.
            var subCatalog = deviceDirectory.Split(Path.DirectorySeparatorChar).Last();
            var fullFilePath = Path.Combine(Path.GetDirectoryName(fileName), targetFilePath);
            return new FileDeviceConfiguration(uniqueId, subCatalog, name, group, version, hash, fullFilePath);
        }

        public static void ReadMetaData(string filePath, out Guid uniqueId, out string name, out string version, out string targetFilePath, out string hash)
        {
            var fileInfo = new FileInfo(filePath);
            // Defaults apply to any attribute the line lacks: Guid.Empty, the file name as the
            // name, and an empty version, path and hash.
            uniqueId = Guid.Empty;
            name = Path.GetFileName(filePath);
            version = string.Empty;
            targetFilePath = string.Empty;
            hash = string.Empty;

            using (var fileStream = fileInfo.OpenRead())
            using (var sr = new StreamReader(fileStream))
            {
                string line = null;
                // Only the second line is examined; the first is read and discarded. With fewer
                // than two lines, line stays null and Regex.Match throws, which the configuration
                // scan logs and skips.
                for (var i = 0; i < 2; ++i)
                    line = sr.ReadLine();
                // Each attribute takes the first quoted value after its name, matched
                // non-greedily. On a line with Name="Dev" Version="1.2", the name is Dev and the
                // version is 1.2. A UniqueId that is not a valid Guid makes Guid.Parse throw.
                var uniqueIdMatch = Regex.Match(line, @"UniqueId=""(.*?)""");
                if (uniqueIdMatch.Success)
                    uniqueId = Guid.Parse(uniqueIdMatch.Groups[1].Value);

                var nameMatch = Regex.Match(line, @"Name=""(.*?)""");
                if (nameMatch.Success)
                    name = nameMatch.Groups[1].Value;

                var versionMatch = Regex.Match(line, @"Version=""(.*?)""");
                if (versionMatch.Success)
                    version = versionMatch.Groups[1].Value;

                var pathMatch = Regex.Match(line, @"Path=""(.*?)""");
                if (pathMatch.Success)
                    targetFilePath = pathMatch.Groups[1].Value;

                var hashMatch = Regex.Match(line, @"Hash=""(.*?)""");
                if (hashMatch.Success)
                    hash = hashMatch.Groups[1].Value;
            }
        }

        public IEnumerable<IDeviceConfiguration> DiscoverConfigurationsByFirmwareFiles()
        {
            if (!Directory.Exists(Default.AutoDetectionFirmwareFilesPath))
                return Enumerable.Empty<IDeviceConfiguration>();
            return DiscoverConfigurationsByFirmwareFilesForProtocol(Default.AutoDetectionFirmwareFilesPath);
        }
        
        private IEnumerable<IDeviceConfiguration> DiscoverConfigurationsByFirmwareFilesForProtocol(string protocolConfigurationsPath)
        {
            var deviceConfigurations = new List<IDeviceConfiguration>();
            foreach (var catalog in Directory.GetDirectories(protocolConfigurationsPath))
            {
                if (!Directory.EnumerateDirectories(catalog).Any()) continue;
                var group = GetDeviceGroup(catalog);
                deviceConfigurations.AddRange(DiscoverDeviceConfigurationsByFirmwareFilesInCatalog(catalog, group));
            }
            return deviceConfigurations;
        }

        private IEnumerable<IDeviceConfiguration> DiscoverDeviceConfigurationsByFirmwareFilesInCatalog(string catalog, string group)
        {
            var deviceConfigurations = new List<IDeviceConfiguration>();
            foreach (var directory in Directory.GetDirectories(catalog))
            {
                if (!Directory.EnumerateDirectories(directory).Any())
                    continue;
                // Only the last version directory in version order is used, so "10" is picked over
                // "9".
                var newestVersionDirectory = Directory.GetDirectories(directory).OrderBy(dir => dir, VersionNameComparer.Instance).Last();
                // Only files in that newest version folder become entries. Unlike the
                // configuration scan, older versions are ignored.
                deviceConfigurations.AddRange(Directory.GetFiles(newestVersionDirectory)
                    .Select(fileName => DiscoverDeviceConfigurationByFirmwareFile(directory, fileName, group))
                    .Where(deviceConfiguration => deviceConfiguration != null));
            }
            return deviceConfigurations;
        }

        private IDeviceConfiguration DiscoverDeviceConfigurationByFirmwareFile(string deviceDirectory, string fileName, string group)
        {
            if (!fileName.EndsWith(FirmwareFileExtension))
                return null;
            try
            {
                return CreateFileDeviceConfigurationByFirmwareFile(deviceDirectory, fileName, group);
            }
            catch (Exception ex)
            {
                // Если в процессе распарсивания файла случились проблемы
                JalmenexLogging.LogErrorException(typeof(DiscoverConfigurationsService),
                    nameof(DiscoverDeviceConfigurationByFirmwareFile), fileName, ex);
                return null;
            }
        }

        private static FileDeviceConfiguration CreateFileDeviceConfigurationByFirmwareFile(string deviceDirectory, string fileName,
            string group)
        {
            // Firmware entries get no metadata: Guid.Empty, an empty version and hash, and the
            // device folder name as both sub-catalog and name. For root/Cat/Pump/2/x.fw the name
            // is "Pump" and the path is the file itself.
            var subCatalog = deviceDirectory.Split(Path.DirectorySeparatorChar).Last();
            var name = subCatalog;
            var version = "";
            var fullFilePath = fileName;
            return new FileDeviceConfiguration(Guid.Empty, subCatalog, name, group, version, "", fullFilePath);
        }
    }
}
