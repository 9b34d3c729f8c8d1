// Stand-in for the configurator's firmware model (Configurer.CommonObjects.Firmware):
// finding newer firmware packages for a device.
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.ProjectClasses;
using NuGet;

namespace Configurer.CommonObjects.Firmware
{
    public interface IFirmwareAutoUpdateService : IDeviceService
    {
        /// <summary>
        /// The latest package in the feed for the device, or null when the device's version is
        /// already as new.
        /// </summary>
        Task<IPackage> GetPackageToDownload(string deviceName, string version);

        /// <summary>
        /// The package downloaded locally that is newer than the device's firmware, or null.
        /// </summary>
        Task<IPackage> GetPackageToUpdate(Device device);

        Task<DeviceInfoData> GetDeviceInfo(Device device);
    }
}
