/*
 * Shows a raw byte field as read-only text: each byte in hex, joined by dashes.
 */
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class StreamConveter : BaseSimpleTypeConverter
    {
        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            // E.g. {0x01, 0xAB} becomes "01-AB".
            return BitConverter.ToString(rawValue);
        }

        public override byte[] ConvertBack(object value)
        {
            // These fields are read-only, so writing a value back always fails.
            throw new NotSupportedException();
        }

        public override string ValueType => string.Empty;
    }
}
