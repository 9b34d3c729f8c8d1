using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Route slave id given as a hex number.
    /// </summary>
    public class RouteSlaveIdDigitValue : IRouteSlaveId
    {
        public RouteSlaveIdDigitValue(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The text as the routing table record holds it, kept unchanged.
        /// </summary>
        public string Value { get; }
    }
}
