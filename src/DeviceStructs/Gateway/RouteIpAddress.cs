using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Route interface given as an IP address, in hex or dotted form.
    /// </summary>
    public class RouteIpAddress : IRouteInterface
    {
        public RouteIpAddress(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The text as the routing table record holds it, kept unchanged.
        /// </summary>
        public string Value { get; }
    }
}
