// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// a device's local time together with its time zone.
using System;

namespace Configurer.CommonObjects.Services
{
    public class DeviceTimeInfo
    {
        public DeviceTimeInfo(DateTime dateTime, TimeZoneInfo timeZone)
        {
            DateTime = dateTime;
            TimeZone = timeZone ?? throw new ArgumentNullException(nameof(timeZone));
        }

        /// <summary>
        /// The time in the device's own zone.
        /// </summary>
        public DateTime DateTime { get; }

        public TimeZoneInfo TimeZone { get; }
    }
}
