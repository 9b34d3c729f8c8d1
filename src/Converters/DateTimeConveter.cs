/*
 * Reads and writes a full date and time stored as an unsigned little-endian count of seconds after
 * ProtocolDefaultValues.BaseProtocolDate, keeping the time of day.
 */
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Runtime.Serialization;
using CommonMxCommunication.Helpers;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class DateTimeConveter : UnsignedModbusConverter
    {
        public DateTimeConveter(int dataLength) : base(dataLength) { }

        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            var seconds = ConvertUnsigned(rawValue);

            // The ulong count is turned into a double by AddSeconds, so e.g. 3600 yields the base
            // moment plus one hour.
            return ProtocolDefaultValues.BaseProtocolDate.AddSeconds(seconds);
        }

        public override byte[] ConvertBack(object value)
        {
            var date = (DateTime)value;

            // Fractional seconds are dropped by the cast, then the count is cut to DataLength
            // bytes.
            var seconds = (ulong)date.Subtract(ProtocolDefaultValues.BaseProtocolDate).TotalSeconds;

            return ConvertBackUnsigned(seconds);
        }

        public override string ValueType => $"{Resources.ConfigurationProtocol_DateTimeValueType} {DataLength * 8}";
    }
}
