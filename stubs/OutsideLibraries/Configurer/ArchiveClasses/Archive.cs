// Stand-in for the configurator's object model (Configurer.CommonObjects.ArchiveClasses): an
// archive read from a device: the names of the archived parameters and their records by time.
using System;
using System.Collections.Generic;

namespace Configurer.CommonObjects.ArchiveClasses
{
    public class Archive
    {
        public Archive(List<string> registeredSources, Dictionary<DateTime, ICollection<ArchiveValue>> data, string source)
        {
            RegisteredSources = registeredSources ?? new List<string>();
            Data = data ?? new Dictionary<DateTime, ICollection<ArchiveValue>>();
            Source = source;
        }

        /// <summary>
        /// The names of the parameters that have records.
        /// </summary>
        public IReadOnlyList<string> RegisteredSources { get; }

        /// <summary>
        /// The records, grouped by their time.
        /// </summary>
        public IReadOnlyDictionary<DateTime, ICollection<ArchiveValue>> Data { get; }

        /// <summary>
        /// Where the archive came from.
        /// </summary>
        public string Source { get; }
    }

    /// <summary>
    /// One archived value of one parameter.
    /// </summary>
    public class ArchiveValue
    {
        public ArchiveValue(string name, string value, string quality)
        {
            Name = name;
            Value = value;
            Quality = quality;
        }

        public string Name { get; }

        public string Value { get; }

        /// <summary>
        /// GOOD, BAD or the device's status number.
        /// </summary>
        public string Quality { get; }

        public override string ToString() => $"{Name}={Value} ({Quality})";
    }
}
