using System.Collections.Generic;

namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Gateway settings of one device type, read by XmlSerializer from the embedded
    /// Resources/GatewayProperties.xml.
    /// </summary>
    public class GatewayProperties
    {
        /// <summary>
        /// Device type name as the device reports it.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Incoming interface mask of each route type.
        /// </summary>
        public List<GatewayInterface> Interfaces { get; set; } = new List<GatewayInterface>();
    }

    /// <summary>
    /// Incoming interface mask used by one route type.
    /// </summary>
    public class GatewayInterface
    {
        /// <summary>
        /// Route class name, e.g. nameof(UARTMasterRoute).
        /// </summary>
        public string RouteType { get; set; }

        /// <summary>
        /// Interface mask, see UniversalGatewayInterfaces.
        /// </summary>
        public int Value { get; set; }
    }
}
