using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonMxCommunication.InfrastructureLayer.Details.Services;
using CommonMxCommunication.Services;
using ConfiguratorSide;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Services.FirmwareServices;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // Firmware update from a file without the device side: the vendor's loader program
    // (stubs/firmware-loader/loader.exe) run as the firmware file, and the firmware kept in the
    // local folders.
    [Collection(FirmwareCollection.Name)]
    public sealed class FirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// A new instance for each test, so every test starts from an empty tree and a freshly
        /// reset devices-matching cache.
        /// </summary>
        private readonly FirmwareTestFolders _folders = new FirmwareTestFolders();

        public void Dispose() => _folders.Dispose();

        // Reports synchronously, unlike Progress<T>, so every value is in by the time the update ends.
        private sealed class Recorder : IProgress<int>
        {
            public readonly List<int> Values = new List<int>();
            public void Report(int value) => Values.Add(value);
        }

        /// <summary>
        /// Throws InvalidCastException if the selected firmware is of another kind, which fails the
        /// test.
        /// </summary>
        private static FirmwareContentFile Selected(IFirmwareContentUpdate content) => (FirmwareContentFile)content.SelectedFirmware;

        /// <summary>
        /// The host attribute is the address the loader is run against; these devices are never
        /// read, since only the loader path uses them.
        /// </summary>
        private static StandInMxDeviceCommunication Communication(string host) =>
            new StandInMxDeviceCommunication(StandInDevice.Parse($"<device name=\"MX210\" password=\"1234\" host=\"{host}\"><folder name=\"Settings\"/></device>"));

        /// <summary>
        /// A one-entry descriptor in JSON whose __type hint names FirmwareContentFile, so it
        /// deserializes to a file entry pointing at loader.exe.
        /// </summary>
        private const string Descriptor = "[{\"__type\":\"FirmwareContentFile:CommonMxCommunication.Services\",\"FilePath\":\"loader.exe\",\"IsChecked\":true,\"Title\":\"Pump\"}]";

        /// <summary>
        /// The upper-case name checks that the loader is recognised by its file name regardless of
        /// case.
        /// </summary>
        [Theory]
        [InlineData("loader.exe")]
        [InlineData("LOADER.EXE")]
        public async Task LoaderProgramIsRunWithTheDeviceAddressAndReportsProgress(string name)
        {
            var service = new FirmwareUpdateService(Communication("127.0.0.2"));
            service.FileFirmwareUpdate.FilePath = _folders.File(name);
            File.Copy(FirmwareTestFolders.LoaderPath, service.FileFirmwareUpdate.FilePath, true);
            var progress = new Recorder();

            Assert.True(await service.UpdateFirmware(UpdateType.NewFirmware, progress));
            // The loader counts from 100 to 500; its first value is taken as 0 %.
            Assert.Equal(new[] { 0, 25, 50, 75, 100 }, progress.Values);
        }

        [Fact]
        public async Task LoaderRunsAgainstTheCommunicationThatReplacedTheFirst()
        {
            var service = new FirmwareUpdateService(Communication("no-address"));
            service.FileFirmwareUpdate.FilePath = FirmwareTestFolders.LoaderPath;
            service.Communication = Communication("127.0.0.2");

            Assert.True(await service.UpdateFirmware(UpdateType.NewFirmware));
        }

        [Fact]
        public async Task LoaderErrorFailsTheUpdate()
        {
            // A serial port that does not exist makes the loader fail; this surfaces as false, not
            // as an exception.
            var loader = new FirmwareLoaderService(new SerialCommunicationSettings("/dev/no-such-port"));

            Assert.False(await loader.UpdateFirmware(FirmwareTestFolders.LoaderPath));
        }

        [Fact]
        public async Task FirmwareOfTheDeviceIsListedByVersionAndItsVersionIsSelected()
        {
            // The devices-matching file ties the folder id MX210 to the read device's name "MX210
            // Pump"; its path follows the ProgramDataPath and AppDataPath set by the fixture.
            _folders.File("ProgramData/Jalmenex/DevicesMatching/DevicesMatching.1.0.0/names.ru.txt", "MX210;MX210 Pump\n");
            var old = _folders.File("Firmware/MX210/MX210/MX210.1.0/mx.fw");
            _folders.File("Firmware/MX210/MX210/MX210.1.2/mx.fw");
            // A package id MX210, version 1.2.0, is placed beside the 1.2 firmware; it is listed
            // in PackagesDict under its own version string.
            _folders.Package("Firmware/MX210/MX210/MX210.1.2", "MX210", "1.2.0", "MX210", _folders.File("staging/mx.fw"));
            // Firmware of another device id, which must not appear in the lists.
            _folders.File("Firmware/MX110/MX110/MX110.2.0/mx.fw");
            var content = new FirmwareUpdateService(await FirmwareTestFolders.ReadDevice()).ContentFirmwareUpdate;

            content.SelectFirmwareToUpdate(new DeviceInfoData("MX210", "1.0", "MX210"));

            // Keys come from the version folder names with the device prefix removed: MX210.1.0
            // becomes "1.0".
            Assert.Equal(new[] { "1.0", "1.2" }, content.FirmwaresDict.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "1.2.0" }, content.PackagesDict.Keys);
            // The device reports version 1.0, which is kept, so 1.0 and its mx.fw are selected.
            Assert.Equal(("MX210", "1.0", old), (content.FirmwareCategory, content.SelectedVersion, Selected(content).FilePath));
        }

        [Fact]
        public async Task HighestVersionIsSelectedWhenTheDevicesVersionIsNotKept()
        {
            var communication = await FirmwareTestFolders.ReadDevice(FirmwareTestFolders.Algorithm);
            const string descriptor = "[{\"__type\":\"FirmwareContentFile:CommonMxCommunication.Services\",\"FilePath\":\"mx.fw\",\"IsChecked\":true,\"Title\":\"Pump\"}]";
            _folders.File("FirmwareConfigs/12/12.3/12.3.1.0/MX210 Pump.12.3.json", descriptor);
            _folders.File("FirmwareConfigs/12/12.3/12.3.1.2/MX210 Pump.12.3.json", descriptor);
            // A version folder without a descriptor is not listed, so 1.3 is missing from the
            // keys.
            _folders.File("FirmwareConfigs/12/12.3/12.3.1.3/readme.txt");
            var content = new FirmwareUpdateService(communication).ContentFirmwareUpdate;

            // Version 1.1 is not kept, so the highest listed version, 1.2, is selected.
            content.SelectFirmwareToUpdate(new DeviceInfoData("12.3", "1.1", "12"));

            Assert.Equal(new[] { "1.0", "1.2" }, content.FirmwaresDict.Keys.OrderBy(k => k));
            Assert.Same(content.FirmwaresDict["1.2"].Single(), content.SelectedFirmware);
            // The path is kept as written in the descriptor, not resolved against any folder.
            Assert.Equal("mx.fw", Selected(content).FilePath);
        }

        // Version folders 9.0 and 10.0: the newer is written with nothing selected, and selected.
        [Fact]
        public async Task NewestFirmwareIsTakenByVersionAndWrittenToTheDevice()
        {
            _folders.File("ProgramData/Jalmenex/DevicesMatching/DevicesMatching.1.0.0/names.ru.txt", "MX210;MX210 Pump\n");
            _folders.File("Firmware/MX210/MX210/MX210.9.0/mx.fw", "version 9");
            var newest = _folders.File("Firmware/MX210/MX210/MX210.10.0/mx.fw", "version 10");
            var communication = await FirmwareTestFolders.ReadDevice();
            var service = new FirmwareUpdateService(communication);

            // With nothing selected the update takes the highest version by number, 10.0, and the
            // device stores that file's bytes.
            Assert.True(await service.UpdateFirmware());
            Assert.Equal(File.ReadAllBytes(newest), communication.StandIn.Firmware);
            // Version 1.1 is not among 9.0 and 10.0, so selecting falls back to the newest, and a
            // second update with that selection also succeeds.
            service.ContentFirmwareUpdate.SelectFirmwareToUpdate(new DeviceInfoData("MX210", "1.1", "MX210"));
            Assert.Equal(newest, Selected(service.ContentFirmwareUpdate).FilePath);
            Assert.True(await service.UpdateFirmware());
        }

        // No entry for the device's name, and an id that is only part of another device's folder name.
        [Theory]
        [InlineData("MX110;Other\n")]
        [InlineData("MX21;MX210 Pump\n")]
        public async Task FirmwareOfOtherDevicesIsNotListed(string names)
        {
            // In the second case, MX21 must not match the MX210 folders even though it is a prefix
            // of that name.
            _folders.File("ProgramData/Jalmenex/DevicesMatching/DevicesMatching.1.0.0/names.ru.txt", names);
            _folders.File("Firmware/MX210/MX210/MX210.1.2/mx.fw");
            _folders.Package("Firmware/MX210/MX210/MX210.1.2", "MX210", "1.2.0", "MX210", _folders.File("staging/mx.fw"));
            var content = new FirmwareUpdateService(await FirmwareTestFolders.ReadDevice()).ContentFirmwareUpdate;

            Assert.Empty(content.FirmwaresDict);
            Assert.Empty(content.PackagesDict);
        }

        // As root a read-only file opens for writing all the same; a file that another reader holds
        // open, sharing it for reading only, shows the same fault.
        [Fact]
        public async Task DescriptorOpenForReadingElsewhereIsRead()
        {
            var communication = await FirmwareTestFolders.ReadDevice(FirmwareTestFolders.Algorithm);
            var descriptor = _folders.File("FirmwareConfigs/12/12.3/12.3.1.2/MX210 Pump.12.3.json", Descriptor);

            // The descriptor is held open with read-only sharing, so it is listed only if
            // discovery opens it for reading without asking for write access.
            using (File.Open(descriptor, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal(new[] { "1.2" }, new FirmwareUpdateService(communication).ContentFirmwareUpdate.FirmwaresDict.Keys);
        }

        // The loader kept in the device's folder, not in a version folder: found through the category
        // folder with nothing selected, and with the firmware selected with or without its version.
        [Theory]
        [InlineData(false, null)]
        [InlineData(true, null)]
        [InlineData(true, "1.2")]
        public async Task FirmwareOutsideTheVersionFoldersIsFoundInTheCategoryFolder(bool select, string version)
        {
            // The service is created before any files exist, so the listing must reflect files
            // added afterwards.
            var service = new FirmwareUpdateService(await FirmwareTestFolders.ReadDevice(FirmwareTestFolders.Algorithm));
            _folders.File("FirmwareConfigs/12/12.3/12.3.1.2/MX210 Pump.12.3.json", Descriptor);
            // The loader sits in the algorithm folder Firmware/12/12.3, outside any version
            // folder; the descriptor names it loader.exe.
            File.Copy(FirmwareTestFolders.LoaderPath, _folders.File("Firmware/12/12.3/loader.exe"), true);
            // The category is set by hand, and the update must find the loader through it in each
            // of the three selection cases.
            service.ContentFirmwareUpdate.FirmwareCategory = "12";
            if (select)
                service.ContentFirmwareUpdate.ChangeSelectedFirmwareToUpdate(service.ContentFirmwareUpdate.FirmwaresDict["1.2"].Single(), version);

            Assert.True(await service.UpdateFirmware());
        }
    }
}
