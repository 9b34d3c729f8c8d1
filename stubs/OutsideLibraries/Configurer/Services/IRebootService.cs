// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// restarting the device.
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface IRebootService : IDeviceService
    {
        Task Reboot(IDeviceCommunication deviceCommunication);
    }
}
