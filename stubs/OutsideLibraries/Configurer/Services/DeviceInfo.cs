// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// the status information a device reports: main rows and additional rows of (name, value, unit).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Configurer.CommonObjects.Services
{
    public class DeviceInfo
    {
        public DeviceInfo(IEnumerable<Tuple<string, string, string>> mainInfo,
            IEnumerable<Tuple<string, string, string>> additionalInfo, string additionalInfoTitle)
        {
            MainInfo = (mainInfo ?? Enumerable.Empty<Tuple<string, string, string>>()).ToList();
            AdditionalInfo = (additionalInfo ?? Enumerable.Empty<Tuple<string, string, string>>()).ToList();
            AdditionalInfoTitle = additionalInfoTitle ?? string.Empty;
        }

        public IReadOnlyList<Tuple<string, string, string>> MainInfo { get; }

        public IReadOnlyList<Tuple<string, string, string>> AdditionalInfo { get; }

        /// <summary>
        /// The heading shown over the additional rows.
        /// </summary>
        public string AdditionalInfoTitle { get; }
    }
}
