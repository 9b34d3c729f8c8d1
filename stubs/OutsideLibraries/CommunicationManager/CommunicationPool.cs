// Stand-in for the configurator's connection manager (CommunicationManager): knows which serial
// ports its open connections hold, so that nobody else opens them meanwhile.
using System;
using System.Collections.Generic;

namespace CommunicationManager
{
    public static class CommunicationPool
    {
        private static readonly HashSet<string> BusySerialPorts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Marks the serial port as held by a connection (busy) or as free.</summary>
        public static void SetSerialPortBusy(string portName, bool busy)
        {
            if (portName == null)
                throw new ArgumentNullException(nameof(portName));
            lock (BusySerialPorts)
            {
                if (busy)
                    BusySerialPorts.Add(portName);
                else
                    BusySerialPorts.Remove(portName);
            }
        }

        /// <summary>True while a connection holds the serial port with this name.</summary>
        public static bool IsBusySerialPortConnection(string portName)
        {
            if (string.IsNullOrEmpty(portName))
                return false;
            lock (BusySerialPorts)
                return BusySerialPorts.Contains(portName);
        }
    }
}
