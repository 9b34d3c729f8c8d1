using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Route port, a hex number.
    /// </summary>
    public class RoutePort : IRoutePort
    {
        public RoutePort(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The text as the routing table record holds it, kept unchanged.
        /// </summary>
        public string Value { get; }
    }
}
