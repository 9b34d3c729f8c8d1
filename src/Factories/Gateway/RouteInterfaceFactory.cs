/*
 * Turns a route interface string into a mask or an IP address object. A hex value below 0x100
 * becomes a RouteMask, any larger hex value or a parseable IP address becomes a RouteIpAddress,
 * and anything else falls back to RouteMask "0".
 */
using CommonMxCommunication.DeviceStructs.Gateway;
using Configurer.CommonObjects.GatewayClasses;
using System.Globalization;
using System.Net;

namespace CommonMxCommunication.Factories.Gateway
{
    public static class RouteInterfaceFactory
    {
        public static IRouteInterface Create(string value)
        {
            if (uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint parsed) && parsed < 0x100)
            {
                return new RouteMask(value);
            }
            // For example, "FF" (255) was taken as a mask above, while "100" (256) is still valid
            // hex and lands here.
            if (uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint parsedIpValue))
            {
                return new RouteIpAddress(value);
            }
            if (IPAddress.TryParse(value, out IPAddress parsedIpAddress))
            {
                return new RouteIpAddress(value);
            }
            
            return new RouteMask("0");
        }
    }
}
