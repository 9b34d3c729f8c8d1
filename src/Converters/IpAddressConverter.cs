/*
 * Converts a four-octet field to an IPAddress and back, the device storing the octets in reverse
 * order.
 */
using Jalmenex.Configurer.Localization.Properties;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class IpAddressConverter : BaseSimpleTypeConverter
    {
        
        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            // Raw bytes {4, 3, 2, 1} become the address 1.2.3.4.
            return new IPAddress(rawValue.Reverse().ToArray());
        }

        public override byte[] ConvertBack(object value)
        {
            return ((IPAddress) value).GetAddressBytes().Reverse().ToArray();
        }

        /// <summary>
        /// Reported as an unsigned 32-bit value, whatever the byte count.
        /// </summary>
        public override string ValueType => $"{Resources.ConfigurationProtocol_UnsignedValueType} 32";
    }
}
