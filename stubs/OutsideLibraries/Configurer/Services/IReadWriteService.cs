// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// marks a communication that can read and write the device's parameters.
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface IReadWriteService : IDeviceService
    {
    }
}
