// Stand-in for the configurator's firmware model (Configurer.CommonObjects.Firmware):
// hands out the NuGet.Core repository that firmware packages are found and installed from. The
// feed is a folder of .nupkg files named by the FirmwarePackagesFeedPath setting.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using NuGet;

namespace Configurer.CommonObjects.Firmware
{
    public static class FirmwarePackageRepositoryFactory
    {
        private static readonly ConcurrentDictionary<string, IPackageRepository> Repositories =
            new ConcurrentDictionary<string, IPackageRepository>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The repository on the given feed folder, or on the configured firmware package feed
        /// when source is empty. One repository is kept per folder.
        /// </summary>
        public static IPackageRepository GetInstance(string source)
        {
            var feedPath = string.IsNullOrWhiteSpace(source)
                ? Jalmenex.Configuration.Default.FirmwarePackagesFeedPath
                : source;
            if (string.IsNullOrWhiteSpace(feedPath))
                throw new InvalidOperationException("No firmware package feed folder is configured.");

            return Repositories.GetOrAdd(Path.GetFullPath(feedPath), path => new FolderFeed(path));
        }
    
        /// <summary>
        /// A served feed marks only the newest version of each id as the latest; a bare folder
        /// would mark every release, so it lists the newest version of each id only. Older
        /// versions can still be installed by id and version.
        /// </summary>
        private sealed class FolderFeed : LocalPackageRepository
        {
            public FolderFeed(string path) : base(path)
            {
            }

            public override IQueryable<IPackage> GetPackages() =>
                base.GetPackages().ToList().GroupBy(p => p.Id, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.OrderByDescending(p => p.Version).First()).AsQueryable();
        }
    }
}
