using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Route interface given as a hex mask of UniversalGatewayInterfaces (below 0x100).
    /// </summary>
    public class RouteMask : IRouteInterface
    {
        public RouteMask(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The text as the routing table record holds it, kept unchanged.
        /// </summary>
        public string Value { get; }
    }
}
