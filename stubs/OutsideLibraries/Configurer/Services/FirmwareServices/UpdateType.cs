// Stand-in for the configurator's firmware services (Configurer.CommonObjects.Services.FirmwareServices):
// where an update takes its firmware from.
namespace Configurer.CommonObjects.Services.FirmwareServices
{
    public enum UpdateType
    {
        /// <summary>The file the user picked (IFirmwareFileUpdate.FilePath).</summary>
        NewFirmware,
        /// <summary>The firmware selected among those kept locally (IFirmwareContentUpdate.SelectedFirmware).</summary>
        AvailableFirmware
    }
}
