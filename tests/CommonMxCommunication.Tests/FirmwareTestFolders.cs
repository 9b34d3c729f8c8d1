using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using ConfiguratorSide;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.DataParsers;
using NuGet;
using Settings = Jalmenex.Configuration.Settings;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // The firmware tests change the process-wide application settings, so they run one at a time.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class FirmwareCollection
    {
        public const string Name = "Firmware folders";
    }

    /// <summary>
    /// A temporary folder tree that the application settings point at while a test runs (restored
    /// on Dispose), and the files and packages the firmware tests put into it.
    /// </summary>
    public sealed class FirmwareTestFolders : IDisposable
    {
        private readonly string[] _saved;

        public FirmwareTestFolders()
        {
            var settings = Settings.Default;
            _saved = new[] { settings.ProgramDataPath, settings.AppDataPath, settings.AutoDetectionFirmwareFilesPath,
                settings.AutoDetectionFirmwareLocalConfigsPath, settings.AutoDetectionDevicesConfigurationPath, settings.FirmwarePackagesFeedPath };
            // Hex digits only: the library picks the devices-matching file by "ru" in its path.
            Root = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N"));
            settings.ProgramDataPath = Path.Combine(Root, "ProgramData");
            settings.AppDataPath = "Jalmenex";
            settings.AutoDetectionFirmwareFilesPath = Path.Combine(Root, "Firmware");
            settings.AutoDetectionFirmwareLocalConfigsPath = Path.Combine(Root, "FirmwareConfigs");
            settings.AutoDetectionDevicesConfigurationPath = Path.Combine(Root, "DevicesConfigurations");
            settings.FirmwarePackagesFeedPath = Path.Combine(Root, "Feed");
            // Each test reads its own devices-matching file, as on a fresh start of the configurator.
            typeof(DevicesMatchingParser).GetProperty(nameof(DevicesMatchingParser.DevicesNames)).SetValue(null, null);
        }

        public string Root { get; }

        public static string LoaderPath { get; } = FindLoader();

        /// <summary>
        /// Writes text to the file at Root/relativePath, creating its folders; returns its full path.
        /// </summary>
        public string File(string relativePath, string text = "")
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Writes a zip at Root/relativePath whose entries hold their own names as text.
        /// </summary>
        public string Zip(string relativePath, params string[] entryNames)
        {
            var path = File(relativePath);
            System.IO.File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var name in entryNames)
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(name);
            return path;
        }

        /// <summary>
        /// Builds the package id.version (title as given) holding the files, into the folder
        /// relativeFolder of Root; returns the .nupkg path.
        /// </summary>
        public string Package(string relativeFolder, string id, string version, string title, params string[] files)
        {
            var builder = new PackageBuilder { Id = id, Version = new SemanticVersion(version), Title = title, Description = id };
            builder.Authors.Add("Tests");
            foreach (var file in files)
                builder.Files.Add(new PhysicalPackageFile { SourcePath = file, TargetPath = Path.GetFileName(file) });
            var path = File(Path.Combine(relativeFolder, $"{id}.{version}.nupkg"));
            using (var stream = System.IO.File.Create(path))
                builder.Save(stream);
            return path;
        }

        /// <summary>Identity of a device running algorithm 12.3 (package id "12.3", category "12"), version 1.1.</summary>
        public const string Algorithm = "algorithmName=\"Pump\" algorithmGroup=\"12\" algorithmNumber=\"3\" algorithmVersion=\"1.1\"";

        /// <summary>
        /// A communication with a stand-in device named "MX210 Pump", read so that it knows the
        /// device's identity (firmware 1.1, and the algorithm attributes given).
        /// </summary>
        public static async Task<StandInMxDeviceCommunication> ReadDevice(string algorithm = "")
        {
            var device = StandInDevice.Parse($"<device name=\"MX210 Pump\" firmware=\"1.1\" password=\"1234\" host=\"127.0.0.1\" {algorithm}>" +
                "<folder name=\"Settings\"><parameter name=\"Speed\" type=\"unsigned\" size=\"2\" register=\"0x0100\" access=\"rw\" value=\"5\"/></folder></device>");
            var communication = new StandInMxDeviceCommunication(device);
            await communication.RereadDevice(device.Password, CancellationToken.None);
            return communication;
        }

        public void Dispose()
        {
            var settings = Settings.Default;
            settings.ProgramDataPath = _saved[0];
            settings.AppDataPath = _saved[1];
            settings.AutoDetectionFirmwareFilesPath = _saved[2];
            settings.AutoDetectionFirmwareLocalConfigsPath = _saved[3];
            settings.AutoDetectionDevicesConfigurationPath = _saved[4];
            settings.FirmwarePackagesFeedPath = _saved[5];
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }

        private static string FindLoader()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "stubs", "firmware-loader", "loader.exe");
                if (System.IO.File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException("The firmware loader stand-in stubs/firmware-loader/loader.exe is missing.");
        }
    }
}
