/*
 * Maps a signed field holding a UTC offset in minutes to a system TimeZoneInfo and back. Only the
 * base offset counts, so daylight-saving rules play no part.
 */
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class TimeZoneConverter : SignedModbusConverter
    {
        public TimeZoneConverter(int dataLength) : base(dataLength) {}

        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            var minutes = ConvertSigned(rawValue);
            // Picks the first system zone whose base offset equals the minutes, e.g. 180 for
            // +03:00, or UTC when none matches.
            return TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(tz => tz.BaseUtcOffset == TimeSpan.FromMinutes(minutes)) ?? TimeZoneInfo.Utc;
        }

        public override byte[] ConvertBack(object value)
        {
            // Convert.ToInt64 rounds the double minute count before it is written in DataLength
            // bytes.
            var totalMinutes = System.Convert.ToInt64(((TimeZoneInfo) value).BaseUtcOffset.TotalMinutes);
            return ConvertBackSigned(totalMinutes);
        }
    }
}
