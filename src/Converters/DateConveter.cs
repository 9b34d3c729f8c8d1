/*
 * Reads and writes a date stored as an unsigned little-endian count of seconds after
 * ProtocolDefaultValues.BaseProtocolDate. Reading drops the time of day, so only the calendar date
 * reaches the caller.
 */
using CommonMxCommunication.Helpers;
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class DateConveter : UnsignedModbusConverter
    {
        public DateConveter(int dataLength) : base(dataLength) { }

        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            var seconds = ConvertUnsigned(rawValue);

            var date = ProtocolDefaultValues.BaseProtocolDate.AddSeconds(seconds);

            // Truncates to midnight of that day, so any time-of-day part carried by the stored
            // seconds is lost on reading.
            date = date.Date;

            return date;
        }

        public override byte[] ConvertBack(object value)
        {
            var date = (DateTime)value;

            // The cast to ulong drops fractional seconds before the count is cut to DataLength
            // bytes.
            var seconds = (ulong)date.Subtract(ProtocolDefaultValues.BaseProtocolDate).TotalSeconds;

            return ConvertBackUnsigned(seconds);
        }

        /// <summary>
        /// Label followed by the bit width; e.g. a 4-byte field reports the date label and 32.
        /// </summary>
        public override string ValueType => $"{Resources.ConfigurationProtocol_DateValueType} {DataLength * 8}";
    }
}
