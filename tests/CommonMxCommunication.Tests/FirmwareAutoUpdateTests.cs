/*
 * Tests finding, downloading and choosing firmware packages inside the folder tree that
 * FirmwareTestFolders creates. Feed packages are zips in a Feed folder, and local ones sit under
 * Firmware/title/id/id.version beside matching DevicesConfigurations folders.
 * FirmwareAutoUpdateService takes a communication read by FirmwareTestFolders.ReadDevice, reads
 * the device info, asks the feed for a package newer than a version and picks a newer local
 * package. FirmwareAutoDownloader unpacks feed packages into the local folders. xUnit runs the
 * tests of one collection one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonMxCommunication.Services;
using Configurer.CommonObjects.Firmware;
using IPackage = NuGet.IPackage;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // Firmware packages found in the feed and downloaded, and the newer local package for a device.
    [Collection(FirmwareCollection.Name)]
    public sealed class FirmwareAutoUpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folders, which
        /// Dispose removes.
        /// </summary>
        private readonly FirmwareTestFolders _folders = new FirmwareTestFolders();

        public void Dispose() => _folders.Dispose();

        /// <summary>
        /// The download sorts the zip's files by kind, as the first test's listings show: the fw
        /// file and loader.exe go to Firmware, the cfg and prg to DevicesConfigurations, and the
        /// json to FirmwareConfigs. Readme.txt appears in none of them.
        /// </summary>
        private void FeedPackage(string id, string version, string title) =>
            _folders.Package("Feed", id, version, title,
                _folders.Zip($"staging/{id}/{version}/firmware.zip", "cfg/pump.owencfg", "pump.prg", $"{id}.fw", "loader.exe", "mx.json", "readme.txt"));

        // The package id.version (title as given) in the local firmware folders, with its
        // configuration folder and, when named, its firmware file.
        private void KeepPackage(string title, string id, string version, string firmware)
        {
            // The package goes in the version folder. The firmware file is added only when named,
            // so a null firmware leaves the package alone there.
            var folder = $"Firmware/{title}/{id}/{id}.{version}";
            _folders.Package(folder, id, version, title, _folders.File("staging/mx.fw"));
            if (firmware != null)
                _folders.File($"{folder}/{firmware}");
            _folders.File($"DevicesConfigurations/{title}/{id}/{id}.{version}/pump.owencfg");
        }

        /// <summary>
        /// Lines of two fields split by a semicolon. The service uses them to find a device that
        /// has no algorithm attributes.
        /// </summary>
        private void Names(string lines) => _folders.File("ProgramData/Jalmenex/DevicesMatching/DevicesMatching.1.0.0/names.ru.txt", lines);

        /// <summary>
        /// Reads a device with the given algorithm attributes, then asks the service for a local
        /// package to update it with.
        /// </summary>
        private static async Task<IPackage> PackageToUpdate(string algorithm)
        {
            var communication = await FirmwareTestFolders.ReadDevice(algorithm);
            return await new FirmwareAutoUpdateService(communication).GetPackageToUpdate(communication.CurrentDevice);
        }

        /// <summary>
        /// File names of one folder, sorted ordinally and joined by spaces, for one-line
        /// comparisons.
        /// </summary>
        private string Files(string folder) =>
            string.Join(" ", Directory.GetFiles(Path.Combine(_folders.Root, folder)).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));

        [Fact]
        public async Task NewerFeedPackageIsDownloadedUnpackedAndOfferedForUpdate()
        {
            // Two packages under title 12. Only id 12.3 matches the device's group and number, so
            // 12.4 is not offered even though it is newer.
            FeedPackage("12.3", "1.2.0", "12");
            FeedPackage("12.4", "2.0.0", "12");
            var communication = await FirmwareTestFolders.ReadDevice(FirmwareTestFolders.Algorithm);
            var service = new FirmwareAutoUpdateService(communication);

            var info = await service.GetDeviceInfo(communication.CurrentDevice);
            // Number joins the group and the number, Version is the algorithm version, and
            // Category is the group.
            Assert.Equal(("12.3", "1.1", "12"), (info.Number, info.Version, info.Category));
            // Asking with the feed's own version gives null, since 1.2.0 is not newer than 1.2.
            Assert.Null(await service.GetPackageToDownload(info.Number, "1.2"));
            var package = await service.GetPackageToDownload(info.Number, info.Version);
            var results = new FirmwareAutoDownloader().DownloadAutoDetectionPackages(new[] { package });

            Assert.Equal(new[] { ("12.3", DownloadResult.Success) }, results.Select(r => (r.Key, r.Value)));
            Assert.Equal("12.3.1.2.0.nupkg 12.3.fw loader.exe", Files("Firmware/12/12.3/12.3.1.2.0"));
            Assert.Equal("pump.owencfg pump.prg", Files("DevicesConfigurations/12/12.3/12.3.1.2.0"));
            Assert.Equal("mx.json", Files("FirmwareConfigs/12/12.3/12.3.1.2.0"));
            // After the download the local 1.2.0 is newer than the device's 1.1, so it is offered
            // with the path of its fw file.
            var local = (LocalPackage)await service.GetPackageToUpdate(communication.CurrentDevice);
            Assert.Equal(("1.2.0", Path.Combine(_folders.Root, "Firmware/12/12.3/12.3.1.2.0/12.3.fw")), (local?.Version.ToString(), local?.PackagePath));
        }

        [Fact]
        public async Task DeviceWithoutAlgorithmIsFoundThroughTheDevicesMatchingPackage()
        {
            // Without algorithm attributes the device is matched through names.ru.txt, which comes
            // from the DevicesMatching package in the feed.
            _folders.Package("Feed", "DevicesMatching", "1.0.0", "DevicesMatching", _folders.File("staging/names.ru.txt", "MX110;Other\nMX210;MX210 Pump\n"));
            _folders.File("Firmware/MX210/MX210/MX210.1.0.0/mx.fw");
            // Two local MX210 versions are set up, and the newer 1.2.0 is the one expected.
            _folders.Package("Firmware/MX210/MX210/MX210.1.0.0", "MX210", "1.0.0", "MX210", _folders.File("staging/mx.fw"));
            _folders.File("Firmware/MX210/MX210/MX210.1.2.0/mx.fw");
            _folders.Package("Firmware/MX210/MX210/MX210.1.2.0", "MX210", "1.2.0", "MX210", _folders.File("staging/mx.fw"));
            var communication = await FirmwareTestFolders.ReadDevice();
            var service = new FirmwareAutoUpdateService(communication);

            Assert.Equal("MX210", (await service.GetDeviceInfo(communication.CurrentDevice)).Number);
            var package = (LocalPackage)await service.GetPackageToUpdate(communication.CurrentDevice);
            Assert.Equal("1.2.0", package.Version.ToString());
            Assert.Equal(Path.Combine(_folders.Root, "Firmware/MX210/MX210/MX210.1.2.0/mx.fw"), package.PackagePath);
        }

        // Version folders 9.0 and 10.0, for a device with an algorithm and for one found by name.
        [Theory]
        [InlineData("12", "12.3", FirmwareTestFolders.Algorithm)]
        [InlineData("MX210", "MX210", "")]
        public async Task NewestVersionFolderIsTakenByVersion(string title, string id, string algorithm)
        {
            // Version folders are compared as versions, so 10.0 wins over 9.0 even though it sorts
            // before it as text.
            Names("MX210;MX210 Pump\n");
            KeepPackage(title, id, "9.0", $"{id}.fw");
            KeepPackage(title, id, "10.0", $"{id}.fw");

            Assert.Equal("10.0", (await PackageToUpdate(algorithm))?.Version.ToString());
        }

        // Group "2" is part of group 12's folder names, "12.3" part of algorithm 12.31's; a version
        // folder holding only the package, whose name carries the number 3, has no firmware file.
        [Theory]
        [InlineData("2", "12.3", "12.3.fw")]
        [InlineData("12", "12.31", "12.31.fw")]
        [InlineData("12", "12.3", null)]
        public async Task NoPackageIsOfferedFromAnotherAlgorithmOrWithoutAFirmwareFile(string group, string id, string firmware)
        {
            // The local package sits under title 12 in each row. The device reads as number 3 with
            // version 1.1 and the row's group.
            KeepPackage("12", id, "1.2", firmware);

            Assert.Null(await PackageToUpdate($"algorithmName=\"Pump\" algorithmGroup=\"{group}\" algorithmNumber=\"3\" algorithmVersion=\"1.1\""));
        }

        [Fact]
        public async Task NoPackageIsOfferedFromTheFolderOfALongerId()
        {
            // The names file gives MX21, so the folders named MX210 must not match it as a prefix.
            Names("MX21;MX210 Pump\n");
            KeepPackage("MX210", "MX210", "1.2", "MX210.fw");

            Assert.Null(await PackageToUpdate(""));
        }

        [Fact]
        public async Task DeviceWithoutLocalFoldersHasNoPackageToUpdate()
        {
            var communication = await FirmwareTestFolders.ReadDevice(FirmwareTestFolders.Algorithm);

            Assert.Null(await new FirmwareAutoUpdateService(communication).GetPackageToUpdate(communication.CurrentDevice));
        }

        // A served feed marks only the newest version of an id as latest; the folder feed must too.
        [Fact]
        public async Task NewestPackageOfTheFeedIsOffered()
        {
            FeedPackage("MX210", "1.0.0", "MX210");
            FeedPackage("MX210", "1.3.0", "MX210");

            // The service works without a communication for a feed query. The lower-case id still
            // finds the MX210 packages, and of 1.0.0 and 1.3.0 only the newest is returned.
            Assert.Equal("1.3.0", (await new FirmwareAutoUpdateService(null).GetPackageToDownload("mx210", "1.1"))?.Version.ToString());
        }

        [Fact]
        public void PackageWhoseTitleLeavesTheFirmwareFolderFailsAlone()
        {
            // A title of .. would put the unpacked files one level above the firmware folder. That
            // package fails, while the other one in the same call succeeds.
            FeedPackage("MX210", "1.2.0", "..");
            FeedPackage("MX110", "2.0.0", "MX110");
            // Sorted by id so the results compare in a fixed order.
            var packages = FirmwarePackageRepositoryFactory.GetInstance(string.Empty).GetPackages().OrderBy(p => p.Id).ToList();

            var results = new FirmwareAutoDownloader().DownloadAutoDetectionPackages(packages);

            Assert.Equal(new[] { ("MX110", DownloadResult.Success), ("MX210", DownloadResult.Failed) }, results.Select(r => (r.Key, r.Value)));
            // No MX210 folder appears at the root.
            Assert.False(Directory.Exists(Path.Combine(_folders.Root, "MX210")));
        }
    }
}
