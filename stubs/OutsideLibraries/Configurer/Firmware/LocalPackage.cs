// Stand-in for the configurator's firmware model (Configurer.CommonObjects.Firmware):
// a firmware package read from a .nupkg file on disk (by NuGet.Core), together with the path of
// the firmware file it delivers.
using NuGet;

namespace Configurer.CommonObjects.Firmware
{
    public class LocalPackage : ZipPackage
    {
        /// <summary>
        /// Reads the package's manifest from the .nupkg file; throws when the file is missing or
        /// is not a package.
        /// </summary>
        public LocalPackage(string nupkgFilePath) : base(nupkgFilePath)
        {
            NupkgFilePath = nupkgFilePath;
            PackagePath = nupkgFilePath;
        }

        /// <summary>
        /// The .nupkg file the package was read from.
        /// </summary>
        public string NupkgFilePath { get; }

        /// <summary>
        /// The firmware file this package delivers; the .nupkg file until a caller sets it.
        /// </summary>
        public string PackagePath { get; set; }
    }
}
