// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// a service that a device communication offers, looked up by its interface name.
namespace Configurer.CommonObjects.CommunicationClasses
{
    public interface IDeviceService
    {
        /// <summary>
        /// The service's own name.
        /// </summary>
        string Name { get; }
    }
}
