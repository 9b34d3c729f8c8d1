// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// settings of a Modbus TCP link.
using System;

namespace Configurer.CommonObjects.CommunicationClasses
{
    public class TcpCommunicationSettings : ICommunicationSettings
    {
        public TcpCommunicationSettings(string ipAddress, int port = 502)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
                throw new ArgumentException("An IP address is required.", nameof(ipAddress));
            if (port <= 0 || port > 65535)
                throw new ArgumentOutOfRangeException(nameof(port));
            IpAddress = ipAddress;
            Port = port;
        }

        public string IpAddress { get; }

        public int Port { get; }

        public string Address => IpAddress + ":" + Port;
    }
}
