using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonMxCommunication.Services;
using Configurer.CommonObjects.Firmware;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // Job 15: firmware packages found in the feed and downloaded, and the newer local package for a device.
    [Collection(FirmwareCollection.Name)]
    public sealed class FirmwareAutoUpdateTests : IDisposable
    {
        private readonly FirmwareTestFolders _folders = new FirmwareTestFolders();

        public void Dispose() => _folders.Dispose();

        private void FeedPackage(string id, string version, string title) =>
            _folders.Package("Feed", id, version, title,
                _folders.Zip($"staging/{id}/{version}/firmware.zip", "cfg/pump.owencfg", "pump.prg", "mx.fw", "loader.exe", "mx.json", "readme.txt"));

        private string Files(string folder) =>
            string.Join(" ", Directory.GetFiles(Path.Combine(_folders.Root, folder)).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));

        [Fact]
        public async Task NewerFeedPackageIsDownloadedUnpackedAndOfferedForUpdate()
        {
            FeedPackage("12.3", "1.2.0", "12");
            FeedPackage("12.4", "2.0.0", "12");
            var communication = await FirmwareTestFolders.ReadDevice(FirmwareTestFolders.Algorithm);
            var service = new FirmwareAutoUpdateService(communication);

            var info = await service.GetDeviceInfo(communication.CurrentDevice);
            Assert.Equal(("12.3", "1.1", "12"), (info.Number, info.Version, info.Category));
            Assert.Null(await service.GetPackageToDownload(info.Number, "1.2"));
            var package = await service.GetPackageToDownload(info.Number, info.Version);
            var results = new FirmwareAutoDownloader().DownloadAutoDetectionPackages(new[] { package });

            Assert.Equal(new[] { ("12.3", DownloadResult.Success) }, results.Select(r => (r.Key, r.Value)));
            Assert.Equal("12.3.1.2.0.nupkg loader.exe mx.fw", Files("Firmware/12/12.3/12.3.1.2.0"));
            Assert.Equal("pump.owencfg pump.prg", Files("DevicesConfigurations/12/12.3/12.3.1.2.0"));
            Assert.Equal("mx.json", Files("FirmwareConfigs/12/12.3/12.3.1.2.0"));
            Assert.Equal("1.2.0", (await service.GetPackageToUpdate(communication.CurrentDevice))?.Version.ToString());
        }

        [Fact]
        public async Task DeviceWithoutAlgorithmIsFoundThroughTheDevicesMatchingPackage()
        {
            _folders.Package("Feed", "DevicesMatching", "1.0.0", "DevicesMatching", _folders.File("staging/names.ru.txt", "MX110;Other\nMX210;MX210 Pump\n"));
            _folders.File("Firmware/MX210/MX210/MX210.1.0.0/mx.fw");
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

            Assert.Equal("1.3.0", (await new FirmwareAutoUpdateService(null).GetPackageToDownload("mx210", "1.1"))?.Version.ToString());
        }

        [Fact]
        public void PackageWhoseTitleLeavesTheFirmwareFolderFailsAlone()
        {
            FeedPackage("MX210", "1.2.0", "..");
            FeedPackage("MX110", "2.0.0", "MX110");
            var packages = FirmwarePackageRepositoryFactory.GetInstance(string.Empty).GetPackages().OrderBy(p => p.Id).ToList();

            var results = new FirmwareAutoDownloader().DownloadAutoDetectionPackages(packages);

            Assert.Equal(new[] { ("MX110", DownloadResult.Success), ("MX210", DownloadResult.Failed) }, results.Select(r => (r.Key, r.Value)));
            Assert.False(Directory.Exists(Path.Combine(_folders.Root, "MX210")));
        }
    }
}
