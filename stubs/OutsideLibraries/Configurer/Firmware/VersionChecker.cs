// Stand-in for the configurator's object model (Configurer.CommonObjects.Firmware): compares
// firmware and algorithm versions. Versions are compared in their normal form, where missing
// and trailing zero parts count alike ("1.2", "1.2.0" and "1.2.0.0" are one version).
using System;

namespace Configurer.CommonObjects.Firmware
{
    public static class VersionChecker
    {
        /// <summary>
        /// True when currentVersion is the same as version or newer.
        /// </summary>
        public static bool IsCurrentVersionEqualOrHigher(Version version, Version currentVersion)
        {
            if (version == null)
                throw new ArgumentNullException(nameof(version));
            if (currentVersion == null)
                throw new ArgumentNullException(nameof(currentVersion));
            return Normalize(currentVersion) >= Normalize(version);
        }

        /// <summary>
        /// Parses a version ("3" is read as 3.0) and gives its normal form: major and minor, then
        /// build and revision only as far as they are not zero ("1.2.0.0" gives 1.2, "1.2.3.0"
        /// gives 1.2.3).
        /// </summary>
        public static Version Normalize(string version)
        {
            if (version == null)
                throw new ArgumentNullException(nameof(version));
            var text = version.Trim();
            if (int.TryParse(text, out var major))
                return new Version(major, 0);
            return Normalize(Version.Parse(text));
        }

        private static Version Normalize(Version version)
        {
            var build = Math.Max(version.Build, 0);
            var revision = Math.Max(version.Revision, 0);
            if (revision != 0)
                return new Version(version.Major, version.Minor, build, revision);
            if (build != 0)
                return new Version(version.Major, version.Minor, build);
            return new Version(version.Major, version.Minor);
        }
    }
}
