// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// marks a communication whose device can be calibrated.
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface ICalibrationService : IDeviceService
    {
    }
}
