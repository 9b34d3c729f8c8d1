// Stand-in for the configurator's firmware services (Configurer.CommonObjects.Services.FirmwareServices):
// the firmware kept locally for one device, by version, and the choice among it.
using System.Collections.Generic;
using Configurer.CommonObjects.DeviceInfoClasses;
using NuGet;

namespace Configurer.CommonObjects.Services.FirmwareServices
{
    public interface IFirmwareContentUpdate
    {
        /// <summary>
        /// Firmware items by version.
        /// </summary>
        Dictionary<string, List<IFirmwareContent>> FirmwaresDict { get; }

        /// <summary>
        /// Firmware packages by version.
        /// </summary>
        Dictionary<string, IPackage> PackagesDict { get; }

        IFirmwareContent SelectedFirmware { get; set; }

        /// <summary>
        /// The folder under the firmware files folder the device's firmware is kept in.
        /// </summary>
        string FirmwareCategory { get; set; }

        string SelectedVersion { get; set; }

        /// <summary>
        /// Selects the firmware for the device's version, or the highest version on offer.
        /// </summary>
        void SelectFirmwareToUpdate(DeviceInfoData deviceInfoData);

        void ChangeSelectedFirmwareToUpdate(IFirmwareContent selectedFirmware, string version);
    }
}
