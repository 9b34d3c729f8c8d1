// Stand-in for the configurator's object model (Configurer.CommonObjects.ConfigurationClasses):
// a device configuration kept in a file of the local configuration or firmware folders.
using System;
using Configurer.CommonObjects.Interfaces;

namespace Configurer.CommonObjects.ConfigurationClasses
{
    public class FileDeviceConfiguration : IDeviceConfiguration
    {
        public FileDeviceConfiguration(Guid uniqueId, string subCatalog, string name, string group, string version,
            string hash, string filePath)
        {
            UniqueId = uniqueId;
            SubCatalog = subCatalog;
            Name = name;
            Group = group;
            Version = version;
            Hash = hash;
            FilePath = filePath;
        }

        public Guid UniqueId { get; }

        /// <summary>
        /// The unique id as text.
        /// </summary>
        public string Id => UniqueId.ToString();

        public string SubCatalog { get; }

        public string Name { get; }

        public string Group { get; }

        public string Version { get; }

        /// <summary>
        /// The hash of the file, as its description gives it.
        /// </summary>
        public string Hash { get; }

        public string FilePath { get; }

        public override string ToString() => $"{Group}/{SubCatalog}/{Name} {Version}";
    }
}
