// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// the device's status information.
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface IInfoService : IDeviceService
    {
        Task<DeviceInfo> GetDeviceInfo();
    }
}
