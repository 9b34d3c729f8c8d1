// Stand-in for the configurator's object model (Configurer.CommonObjects.DataParsers): reads a
// devices-matching file, which pairs each device's invariant name (its firmware package id) with
// the name the device shows in one language. The file is text (UTF-8), one pair a line:
// "Name;LocalizedName"; empty lines are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Configurer.CommonObjects.DataParsers
{
    public class DeviceLocalizedName
    {
        public DeviceLocalizedName(string name, string localizedName)
        {
            Name = name;
            LocalizedName = localizedName;
        }

        /// <summary>The invariant name.</summary>
        public string Name { get; }

        public string LocalizedName { get; }
    }

    public static class DevicesMatchingParser
    {
        /// <summary>
        /// The pairs of the file read last; null until a file is read.
        /// </summary>
        public static IReadOnlyList<DeviceLocalizedName> DevicesNames { get; private set; }

        /// <summary>
        /// Reads the file's pairs and keeps them in DevicesNames.
        /// </summary>
        public static IReadOnlyList<DeviceLocalizedName> GetDevicesDeviceLocalizedNames(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            var names = new List<DeviceLocalizedName>();
            foreach (var line in File.ReadAllLines(filePath, Encoding.UTF8).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var separator = line.IndexOf(';');
                if (separator < 0)
                    throw new FormatException($"Expected \"Name;LocalizedName\": {line}");
                names.Add(new DeviceLocalizedName(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()));
            }

            DevicesNames = names;
            return names;
        }
    }
}
