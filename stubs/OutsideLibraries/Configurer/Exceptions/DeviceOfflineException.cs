// Stand-in for the configurator's object model (Configurer.CommonObjects.Exceptions): a device
// service could not reach its device.
using System;

namespace Configurer.CommonObjects.Exceptions
{
    [Serializable]
    public class DeviceOfflineException : Exception
    {
        public DeviceOfflineException(string address, Exception innerException)
            : base($"The device at {address} does not answer.", innerException)
        {
            Address = address;
        }

        /// <summary>
        /// The address of the device's communication.
        /// </summary>
        public string Address { get; }
    }
}
