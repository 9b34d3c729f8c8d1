// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// the device's clock and time zone.
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface ITimeService : IDeviceService
    {
        /// <summary>
        /// Whether SetTime also sets the device's time zone.
        /// </summary>
        bool CanSyncTimeZone { get; }

        Task<DeviceTimeInfo> GetTimeInfo();

        Task SetTime(DeviceTimeInfo deviceTimeInfo);
    }
}
