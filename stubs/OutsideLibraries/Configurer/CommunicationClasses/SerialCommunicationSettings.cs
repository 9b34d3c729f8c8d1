// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// settings of a serial port link.
using System;

namespace Configurer.CommonObjects.CommunicationClasses
{
    public class SerialCommunicationSettings : ICommunicationSettings
    {
        public SerialCommunicationSettings(string port)
        {
            if (string.IsNullOrWhiteSpace(port))
                throw new ArgumentException("A serial port name is required.", nameof(port));
            Port = port;
        }

        /// <summary>
        /// The serial port name, for example "COM3" or "/dev/ttyUSB0".
        /// </summary>
        public string Port { get; }

        /// <summary>
        /// A serial link is addressed by its port name.
        /// </summary>
        public string Address => Port;
    }
}
