using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ConfiguratorSide;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // Firmware update from a file, the device part: a .fw image encrypted with the session
    // password and written to the device's firmware file (0x90, else 0x8000).
    public sealed class FirmwareFileTests : IDisposable
    {
        /// <summary>
        /// The bytes are i*7 truncated to a byte, so the values wrap; for example, i = 37 gives
        /// 259, which is stored as 3.
        /// </summary>
        private readonly byte[] _image = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>
        /// A fresh name for each test instance, so tests never share an image file; the constructor
        /// writes the file and Dispose deletes it.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fw");

        public FirmwareFileTests() => File.WriteAllBytes(_path, _image);

        public void Dispose() => File.Delete(_path);

        // Reports synchronously, so every value is in by the time the update ends.
        private sealed class Recorder : IProgress<int>
        {
            public readonly List<int> Values = new List<int>();
            public void Report(int value) => Values.Add(value);
        }

        /// <summary>A communication that has read a small device, so the session password is known.</summary>
        private static async Task<StandInMxDeviceCommunication> ReadDevice(string attributes = "")
        {
            var device = StandInDevice.Parse($"<device name='MX210' firmware='1.0' password='pw' {attributes}><folder name='Settings'>" +
                "<parameter name='Speed' type='unsigned' size='2' register='0x0100' access='rw' value='5'/></folder></device>");
            var communication = new StandInMxDeviceCommunication(device);
            // Reading with the device's own password is what gives the communication the password
            // used later to encrypt the image.
            await communication.RereadDevice(device.Password, CancellationToken.None);
            return communication;
        }

        private Task<bool> Update(StandInMxDeviceCommunication communication, IProgress<int> progress = null)
        {
            var service = communication.GetService<IFirmwareUpdateService>();
            // FilePath has to be set before UpdateFirmware, which takes the image from this path.
            service.FileFirmwareUpdate.FilePath = _path;
            return service.UpdateFirmware(progress);
        }

        [Fact]
        public async Task FwFileIsWrittenToTheDeviceWithProgress()
        {
            var communication = await ReadDevice();
            var progress = new Recorder();

            Assert.True(await Update(communication, progress));

            Assert.Equal(_image, communication.StandIn.Firmware);
            Assert.True(communication.StandIn.Files.ContainsKey(StandInDevice.FirmwareFile));
            Assert.Equal(100, progress.Values.Last());
        }

        [Fact]
        public async Task DeviceRefusingFile0x90GetsTheFirmwareInFile0x8000()
        {
            var communication = await ReadDevice("firmwareFile='0x8000'");

            Assert.True(await Update(communication));

            Assert.Equal(_image, communication.StandIn.Firmware);
            // Of the two firmware files, only the extended one exists, so the refused 0x90 write
            // left nothing behind.
            Assert.Equal(new[] { StandInDevice.ExtendedFirmwareFile },
                communication.StandIn.Files.Keys.Where(f => f == StandInDevice.FirmwareFile || f == StandInDevice.ExtendedFirmwareFile).ToArray());
        }

        [Fact]
        public async Task ImageTheDeviceCannotDecryptFailsTheUpdate()
        {
            var communication = await ReadDevice();
            // The password changes after the reading, so the image is encrypted with a password
            // the device no longer holds.
            communication.StandIn.Password = "changed at the panel";

            // A failed decryption gives false rather than an exception, and no firmware is stored.
            Assert.False(await Update(communication));
            Assert.Null(communication.StandIn.Firmware);
        }

        [Fact]
        public async Task LostDeviceThrowsDeviceOfflineException()
        {
            var communication = await ReadDevice();
            communication.StandIn.IsOffline = true;

            // Losing the device raises DeviceOfflineException instead of returning false.
            await Assert.ThrowsAsync<DeviceOfflineException>(() => Update(communication));
        }
    }
}
