/*
 * Classifies a slave id string. Any hexadecimal value that fits an int becomes a digit value, and
 * the letters "I", "S" or "G" become a letter value. Everything else becomes digit value "0".
 */
using System.Globalization;
using CommonMxCommunication.DeviceStructs.Gateway;
using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.Factories.Gateway
{
    public static class RouteSlaveIdFactory
    {
        public static IRouteSlaveId Create(string value)
        {
            if (int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int parsed))
            {
                return new RouteSlaveIdDigitValue(value);
            }
            // The comparison is case-sensitive, so "s" falls through to "0".
            if (value == "I" || value == "S" || value == "G")
            {
                return new RouteSlaveIdLetterValue(value);
            }

            return new RouteSlaveIdDigitValue("0");
        }
    }
}
