/*
 * Reads and writes a duration stored as an unsigned little-endian count of seconds, as a TimeSpan.
 */
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class TimeConverter : UnsignedModbusConverter
    {
        public TimeConverter(int dataLength) : base(dataLength) { }

        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            // E.g. a stored 3661 becomes 1 hour, 1 minute and 1 second.
            return TimeSpan.FromSeconds(ConvertUnsigned(rawValue));
        }

        public override byte[] ConvertBack(object value)
        {
            var time = (TimeSpan) value;
            // Fractional seconds are dropped by the cast.
            return ConvertBackUnsigned((ulong) time.TotalSeconds);
        }

        public override string ValueType => $"{Resources.ConfigurationProtocol_TimeValueType} {DataLength * 8}";
    }
}
