using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Route slave id given as one of the letters I, S or G.
    /// </summary>
    public class RouteSlaveIdLetterValue : IRouteSlaveId
    {
        public RouteSlaveIdLetterValue(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The text as the routing table record holds it, kept unchanged.
        /// </summary>
        public string Value { get; }
    }
}
