/*
 * Installs each requested firmware package from the package repository into a folder under the
 * auto-detection firmware path, and reports one result per package. When the installed version
 * folder holds a zip archive, its entries are sorted by extension into three places: a
 * configuration folder, the version folder itself, and a local-configs folder, each keyed by
 * title, id and "id.version". The zip files are deleted afterwards. Every path is built through
 * CombineWithinBase, which throws when a title, id or entry name would resolve outside its base
 * folder; inside the loop that becomes a Failed result.
 */
using Configurer.CommonObjects;
using Configurer.CommonObjects.Firmware;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using NuGet;
using Jalmenex;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис для скачивания прошивок с удалённого репозитория
    /// </summary>
    public class FirmwareAutoDownloader
    {
        #region Private fields

        /// <summary>
        /// Code page handed to Encoding.GetEncoding when the archive is opened, used to decode
        /// entry names.
        /// </summary>
        private const int CodePageNumber = 866;

        private const string ConfigFileExtension = "owencfg";

        private const string PrgFileExtension = "prg";

        private const string BuiltInFirmwareFileExtension = "fw";

        private const string FirmwareProgramFileExtension = "exe";

        private const string FirmwarePathFileExtension = "json";

        private const string ArchiveFileExtension = "zip";
        
        #endregion

        #region Private properties

        /// <summary>
        /// One repository instance is created per downloader and shared by every PackageManager
        /// made in the loop.
        /// </summary>
        private IPackageRepository PackageRepository { get; } = FirmwarePackageRepositoryFactory.GetInstance(string.Empty);

        /// <summary>
        /// Holds the list from the most recent DownloadAutoDetectionPackages call; only that method
        /// reads it.
        /// </summary>
        private IReadOnlyList<IPackage> PackagesToInstall { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Возвращает результат скачивания словаря пакетов
        /// </summary>
        /// <param name="packagesToInstall">Словарь пакетов</param>
        /// <returns>Результат скачивания словаря пакетов</returns>
        public IEnumerable<KeyValuePair<string, DownloadResult>> DownloadAutoDetectionPackages(IReadOnlyList<IPackage> packagesToInstall)
        {
            // The loop sits outside the try, so a null list throws to the caller instead of
            // becoming a result entry.
            PackagesToInstall = packagesToInstall;

            var entries = new List<KeyValuePair<string, DownloadResult>>();

            foreach (var package in PackagesToInstall)
            {
                try
                {
                    // Example: title "Meters" and id "ABC" give <firmware files path>\Meters\ABC,
                    // the same title\id layout the update service's name-based lookup scans.
                    var installPath = CombineWithinBase(Jalmenex.Configuration.Default.AutoDetectionFirmwareFilesPath, package.Title, package.Id);

                    var packageManager = new PackageManager(PackageRepository, installPath);
                    packageManager.InstallPackage(package.Id, package.Version);

                    // The version folder is found by name suffix, so id "ABC" at 1.2.0 matches a
                    // folder such as "ABC.1.2.0". When no folder ends with the version text,
                    // unpacking is skipped and the package still counts as Success.
                    var targetFirmwareDirectory = Directory.GetDirectories(installPath).FirstOrDefault(directory => directory.EndsWith(package.Version.ToString()));

                    if (targetFirmwareDirectory != null)
                    {
                        var isArchiveExists = Directory.EnumerateFiles(targetFirmwareDirectory).Any(file => file.EndsWith($".{ArchiveFileExtension}"));

                        if (isArchiveExists)
                        {
                            UnzipArchiveFromPackage(package, targetFirmwareDirectory);
                        }
                    }

                    // Success means only that install and any unpacking did not throw; a package
                    // without a zip is reported the same way.
                    entries.Add(new KeyValuePair<string, DownloadResult>(package.Id, DownloadResult.Success));
                }
                catch (WebException)
                {
                    // Network failures get their own result so the caller can tell them from other
                    // errors; either way the loop continues with the next package.
                    entries.Add(new KeyValuePair<string, DownloadResult>(package.Id, DownloadResult.WebException));
                }
                catch (Exception)
                {
                    entries.Add(new KeyValuePair<string, DownloadResult>(package.Id, DownloadResult.Failed));
                }
            }
            return entries;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Order matters: the archive is read before ClearTemporaryFilesFrom deletes every zip in
        /// the folder. If unpacking throws, the zip and any files already extracted stay on disk.
        /// </summary>
        private static void UnzipArchiveFromPackage(IPackageMetadata package, string targetFirmwareDirectory)
        {
            // Both target folders are created before the archive is opened, even if it has no
            // entry for them.
            var targetConfigurationDirectory = GetConfigurationDirectoryPath(package);
            var targetFirmwarePathDirectory = GetFirmwarePathDirectoryPath(package);

            UnpackArchiveByFolders(targetConfigurationDirectory, targetFirmwareDirectory, targetFirmwarePathDirectory);
            ClearTemporaryFilesFrom(targetFirmwareDirectory);
        }

        private static string GetConfigurationDirectoryPath(IPackageMetadata package)
        {
            var directoryPath = CombineWithinBase(Jalmenex.Configuration.Default.AutoDetectionDevicesConfigurationPath, package.Title, package.Id, $"{package.Id}.{package.Version}");

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            return directoryPath;
        }

        private static string GetFirmwarePathDirectoryPath(IPackageMetadata package)
        {
            var directoryPath = CombineWithinBase(Jalmenex.Configuration.Default.AutoDetectionFirmwareLocalConfigsPath, package.Title, package.Id,
                $"{package.Id}.{package.Version}");

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            return directoryPath;
        }

        private static void UnpackArchiveByFolders(string configurationDirectory, string firmwareDirectory, string firmwarePathDirectory)
        {
            // The caller has already checked that a zip exists; when there are several, the first
            // one Directory.GetFiles returns is used.
            using (var archive = ZipFile.Open(Directory.GetFiles(firmwareDirectory).FirstOrDefault(file => file.EndsWith($".{ArchiveFileExtension}")), ZipArchiveMode.Read,
                Encoding.GetEncoding(CodePageNumber)))
            {
                // Each entry is tested against every extension, ignoring case, and an entry
                // matching none is skipped. fw and exe files go to the version folder beside the
                // package, owencfg and prg files to the configuration folder, and json files to
                // the local-configs folder.
                foreach (var entry in archive.Entries)
                {
                    if (entry.FullName.EndsWith($".{ConfigFileExtension}", StringComparison.OrdinalIgnoreCase))
                    {
                        ExtractArchiveEntry(entry, configurationDirectory);
                    }

                    if (entry.FullName.EndsWith($".{PrgFileExtension}", StringComparison.OrdinalIgnoreCase))
                    {
                        ExtractArchiveEntry(entry, configurationDirectory);
                    }

                    if (entry.FullName.EndsWith($".{BuiltInFirmwareFileExtension}", StringComparison.OrdinalIgnoreCase))
                    {
                        ExtractArchiveEntry(entry, firmwareDirectory);
                    }

                    if (entry.FullName.EndsWith($".{FirmwareProgramFileExtension}", StringComparison.OrdinalIgnoreCase))
                    {
                        ExtractArchiveEntry(entry, firmwareDirectory);
                    }

                    if (entry.FullName.EndsWith($".{FirmwarePathFileExtension}", StringComparison.OrdinalIgnoreCase))
                    {
                        ExtractArchiveEntry(entry, firmwarePathDirectory);
                    }
                }
            }
        }

        private static void ExtractArchiveEntry(ZipArchiveEntry entry, string pathToExtract)
        {
            // Keeps only the last name segment, so folders inside the archive are flattened. Two
            // entries with the same file name in one target overwrite each other, and the later
            // one stays.
            var name = Path.GetFileName(entry.FullName.Split('/').Last());

            // Overwrite is on, so unpacking a version again replaces its earlier files. A name
            // that resolves outside the target throws InvalidOperationException.
            entry.ExtractToFile(CombineWithinBase(pathToExtract, name), true);
        }

        /// <summary>
        /// Returns the combined path unchanged, or throws when its full form does not lie under the
        /// base.
        /// </summary>
        private static string CombineWithinBase(string basePath, params string[] parts)
        {
            var path = Path.Combine(new[] { basePath }.Concat(parts).ToArray());
            // The trailing separator makes the prefix test match whole folder names: base "C:\Fw"
            // becomes "C:\Fw\", so "C:\Fw2\x" is rejected while "C:\Fw\A\x" passes. An empty base
            // stands for the current directory.
            var baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // Example: base "C:\Fw" with parts "..", "x" resolves to "C:\x" and is rejected. A
            // rooted part replaces the base inside Path.Combine and is rejected the same way. Case
            // is ignored.
            if (!Path.GetFullPath(path).StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Package path is outside of the base directory.");
            }

            return path;
        }

        private static void ClearTemporaryFilesFrom(string temporaryFilesPath)
        {
            // Only names ending in ".zip" in that case are removed; extracted and other files
            // stay.
            var filesToDelete = Directory.GetFiles(temporaryFilesPath).Where(file => file.EndsWith($".{ArchiveFileExtension}"));

            foreach (var fileToDelete in filesToDelete)
            {
                File.Delete(fileToDelete);
            }
        }

        #endregion
    }
}
