// Stand-in for the configurator's application settings (Jalmenex.Configuration): the same
// settings as Settings.Default, read and set under the name Default.
namespace Jalmenex.Configuration
{
    public static class Default
    {
        public static string ProgramDataPath
        {
            get => Settings.Default.ProgramDataPath;
            set => Settings.Default.ProgramDataPath = value;
        }

        public static string AppDataPath
        {
            get => Settings.Default.AppDataPath;
            set => Settings.Default.AppDataPath = value;
        }

        public static string AutoDetectionFirmwareFilesPath
        {
            get => Settings.Default.AutoDetectionFirmwareFilesPath;
            set => Settings.Default.AutoDetectionFirmwareFilesPath = value;
        }

        public static string AutoDetectionFirmwareLocalConfigsPath
        {
            get => Settings.Default.AutoDetectionFirmwareLocalConfigsPath;
            set => Settings.Default.AutoDetectionFirmwareLocalConfigsPath = value;
        }

        public static string AutoDetectionDevicesConfigurationPath
        {
            get => Settings.Default.AutoDetectionDevicesConfigurationPath;
            set => Settings.Default.AutoDetectionDevicesConfigurationPath = value;
        }

        public static string FirmwarePackagesFeedPath
        {
            get => Settings.Default.FirmwarePackagesFeedPath;
            set => Settings.Default.FirmwarePackagesFeedPath = value;
        }
    }
}
