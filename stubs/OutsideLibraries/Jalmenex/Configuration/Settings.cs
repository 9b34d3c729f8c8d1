// Stand-in for the configurator's application settings (Jalmenex.Configuration): the folders of
// firmware files, local firmware configurations, device configurations, program data and the
// feed of firmware packages. Every path can be set; the defaults lie under the user's
// application data folder.
using System;
using System.IO;

namespace Jalmenex.Configuration
{
    public sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        private static string ApplicationData => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>Root of the program data; AppDataPath is combined under it.</summary>
        public string ProgramDataPath { get; set; } = ApplicationData;

        /// <summary>Folder of this application below ProgramDataPath.</summary>
        public string AppDataPath { get; set; } = "Jalmenex";

        /// <summary>Firmware files, in vendor/device/version folders.</summary>
        public string AutoDetectionFirmwareFilesPath { get; set; } = Path.Combine(ApplicationData, "Jalmenex", "Firmware");

        /// <summary>Configurations that come with the local firmware files.</summary>
        public string AutoDetectionFirmwareLocalConfigsPath { get; set; } = Path.Combine(ApplicationData, "Jalmenex", "FirmwareConfigs");

        /// <summary>Device configuration files, in catalog/device/version folders.</summary>
        public string AutoDetectionDevicesConfigurationPath { get; set; } = Path.Combine(ApplicationData, "Jalmenex", "DevicesConfigurations");

        /// <summary>Folder of .nupkg files that firmware packages are found and installed from.</summary>
        public string FirmwarePackagesFeedPath { get; set; } = Path.Combine(ApplicationData, "Jalmenex", "FirmwarePackages");
    }
}
