/*
 * Wraps a port string in a RoutePort, keeping the string unchanged only when it parses as a
 * hexadecimal unsigned 32-bit value and substituting "0" otherwise.
 */
using System.Globalization;
using CommonMxCommunication.DeviceStructs.Gateway;
using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.Factories.Gateway
{
    public static class RoutePortFactory
    {
        public static IRoutePort Create(string value)
        {
            if (!uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
            {
                return new RoutePort("0");
            }
            return new RoutePort(value);
        }
    }
}
