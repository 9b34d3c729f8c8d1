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
    // Job 14 without the device side: the vendor's loader program (stubs/firmware-loader/loader.exe)
    // run as the firmware file, and the firmware kept in the local folders.
    [Collection(FirmwareCollection.Name)]
    public sealed class FirmwareUpdateTests : IDisposable
    {
        private readonly FirmwareTestFolders _folders = new FirmwareTestFolders();

        public void Dispose() => _folders.Dispose();

        // Reports synchronously, unlike Progress<T>, so every value is in by the time the update ends.
        private sealed class Recorder : IProgress<int>
        {
            public readonly List<int> Values = new List<int>();
            public void Report(int value) => Values.Add(value);
        }

        private static FirmwareContentFile Selected(IFirmwareContentUpdate content) => (FirmwareContentFile)content.SelectedFirmware;

        [Fact]
        public async Task LoaderProgramIsRunWithTheDeviceAddressAndReportsProgress()
        {
            var device = StandInDevice.Parse("<device name=\"MX210\" password=\"1234\" host=\"127.0.0.2\"><folder name=\"Settings\"/></device>");
            var service = new FirmwareUpdateService(new StandInMxDeviceCommunication(device));
            service.FileFirmwareUpdate.FilePath = FirmwareTestFolders.LoaderPath;
            var progress = new Recorder();

            Assert.True(await service.UpdateFirmware(UpdateType.NewFirmware, progress));
            // The loader counts from 100 to 500; its first value is taken as 0 %.
            Assert.Equal(new[] { 0, 25, 50, 75, 100 }, progress.Values);
        }

        [Fact]
        public async Task LoaderErrorFailsTheUpdate()
        {
            var loader = new FirmwareLoaderService(new SerialCommunicationSettings("/dev/no-such-port"));

            Assert.False(await loader.UpdateFirmware(FirmwareTestFolders.LoaderPath));
        }

        [Fact]
        public async Task FirmwareOfTheDeviceIsListedByVersionAndItsVersionIsSelected()
        {
            _folders.File("ProgramData/Jalmenex/DevicesMatching/DevicesMatching.1.0.0/names.ru.txt", "MX210;MX210 Pump\n");
            var old = _folders.File("Firmware/MX210/MX210/MX210.1.0/mx.fw");
            _folders.File("Firmware/MX210/MX210/MX210.1.2/mx.fw");
            _folders.Package("Firmware/MX210/MX210/MX210.1.2", "MX210", "1.2.0", "MX210", _folders.File("staging/mx.fw"));
            _folders.File("Firmware/MX110/MX110/MX110.2.0/mx.fw");
            var content = new FirmwareUpdateService(await FirmwareTestFolders.ReadDevice()).ContentFirmwareUpdate;

            content.SelectFirmwareToUpdate(new DeviceInfoData("MX210", "1.0", "MX210"));

            Assert.Equal(new[] { "1.0", "1.2" }, content.FirmwaresDict.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "1.2.0" }, content.PackagesDict.Keys);
            Assert.Equal(("MX210", "1.0", old), (content.FirmwareCategory, content.SelectedVersion, Selected(content).FilePath));
        }

        [Fact]
        public async Task HighestVersionIsSelectedWhenTheDevicesVersionIsNotKept()
        {
            var communication = await FirmwareTestFolders.ReadDevice(FirmwareTestFolders.Algorithm);
            const string descriptor = "[{\"__type\":\"FirmwareContentFile:CommonMxCommunication.Services\",\"FilePath\":\"mx.fw\",\"IsChecked\":true,\"Title\":\"Pump\"}]";
            _folders.File("FirmwareConfigs/12/12.3/12.3.1.0/MX210 Pump.12.3.json", descriptor);
            _folders.File("FirmwareConfigs/12/12.3/12.3.1.2/MX210 Pump.12.3.json", descriptor);
            _folders.File("FirmwareConfigs/12/12.3/12.3.1.3/readme.txt");
            var content = new FirmwareUpdateService(communication).ContentFirmwareUpdate;

            content.SelectFirmwareToUpdate(new DeviceInfoData("12.3", "1.1", "12"));

            Assert.Equal(new[] { "1.0", "1.2" }, content.FirmwaresDict.Keys.OrderBy(k => k));
            Assert.Same(content.FirmwaresDict["1.2"].Single(), content.SelectedFirmware);
            Assert.Equal("mx.fw", Selected(content).FilePath);
        }
    }
}
