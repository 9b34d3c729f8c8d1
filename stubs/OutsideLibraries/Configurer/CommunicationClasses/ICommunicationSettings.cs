// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// the settings of the link a device is reached through (a serial port or a TCP endpoint).
namespace Configurer.CommonObjects.CommunicationClasses
{
    public interface ICommunicationSettings
    {
        /// <summary>
        /// The link's address: the serial port name, or the IP address and port.
        /// </summary>
        string Address { get; }
    }
}
