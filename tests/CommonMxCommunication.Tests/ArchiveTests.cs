// Reading the device's archive (ArchiveService.ReadArchive).
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ConfiguratorSide;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.ArchiveClasses;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;
using Xunit;

namespace CommonMxCommunication.Tests
{
    /// <summary>
    /// Each test reads the device with its password, then reads the archive through the
    /// IArchiveService the communication offers. The archive parts come from the Demo device or
    /// from a parsed device description.
    /// </summary>
    public class ArchiveTests
    {
        /// <summary>
        /// RereadDevice runs first so the communication holds a read device before the service is
        /// asked for. The source name "device" comes back as Archive.Source.
        /// </summary>
        private static async Task<Archive> ReadArchiveAsync(StandInMxDeviceCommunication communication, string password)
        {
            await communication.RereadDevice(password, CancellationToken.None);
            return await communication.GetService<IArchiveService>().ReadArchive("device");
        }

        /// <summary>
        /// Turns the values stored for one time into text and sorts them ordinally, so the
        /// assertions do not depend on the order in which records were parsed.
        /// </summary>
        private static string[] Values(Archive archive, DateTime time) =>
            archive.Data[time].Select(value => value.ToString()).OrderBy(text => text, StringComparer.Ordinal).ToArray();

        [Fact]
        public async Task ReadsTheDemoArchiveInTheDevicesZoneGroupedByTime()
        {
            var archive = await ReadArchiveAsync(TestDevices.Demo(), "demo");

            // Stored at 10:00 and 10:01 UTC; the device's zone is +3 h. Values go through the
            // parameters' converters (float, time); the record of a UID the device lacks is dropped.
            Assert.Equal(new[] { new DateTime(2024, 5, 1, 13, 0, 0), new DateTime(2024, 5, 1, 13, 1, 0) },
                archive.Data.Keys.OrderBy(time => time).ToArray());
            // Each text is the parameter's full path, the converted value and the quality. Status
            // 1 shows as GOOD, 0 as BAD, and other codes as their number, as the theory's 10
            // shows.
            Assert.Equal(new[] { "Measurements.Run time=12:30:00 (BAD)", "Measurements.Temperature=23 (GOOD)" },
                Values(archive, new DateTime(2024, 5, 1, 13, 0, 0)));
            Assert.Equal(new[] { "Measurements.Temperature=24 (2)" }, Values(archive, new DateTime(2024, 5, 1, 13, 1, 0)));
            // Temperature has two records but is listed once, under its full path.
            Assert.Equal(new[] { "Measurements.Run time", "Measurements.Temperature" },
                archive.RegisteredSources.OrderBy(name => name, StringComparer.Ordinal).ToArray());
            Assert.Equal("device", archive.Source);
        }

        /// <summary>
        /// Each row gives the protocol version, the bytes that end every record, the end bytes of
        /// the last record, that record's status and the quality it should read as.
        /// </summary>
        [Theory]
        [InlineData("4.1", "0D0A", "0D0A", "0", "BAD")]   // ArchiveParserVersion2: a record may end with CR LF
        [InlineData("4", "0A0D", "0A0D", "0", "BAD")]     // ArchiveVladParserVersion1: fields end with LF, the record with CR
        [InlineData("4.1", "0D0A", "", "0", "BAD")]       // ArchiveParserVersion2: the last record may lack its end,
        [InlineData("4.1", "0D0A", "", "10", "10")]       // whether its last field is one byte or longer
        public async Task EachProtocolVersionReadsItsRecordEnd(string protocol, string end, string lastEnd, string lastStatus, string lastQuality)
        {
            // One archive part with two records of Level. The second stores the text none instead
            // of a hex value and takes its end bytes and status from the row.
            var communication = new StandInMxDeviceCommunication(StandInDevice.Parse(
                $@"<device name='Logger' protocol='{protocol}' password='pw' host='127.0.0.2'>
                     <archive end='{end}'>
                       <part>
                         <record time='2024-01-01T00:00:00' uid='0x0101' value='7' status='1' />
                         <record time='2024-01-01T00:00:10' uid='0x0101' raw='none' status='{lastStatus}' end='{lastEnd}' />
                       </part>
                     </archive>
                     <folder name='Root' uid='0x0100'>
                       <folder name='Archive' kind='0x0020' uid='0x2000' />
                       <parameter name='Level' uid='0x0101' type='unsigned' size='2' register='0x10' value='0' />
                     </folder>
                   </device>"));

            var archive = await ReadArchiveAsync(communication, "pw");

            // Without a time folder the times stay as stored; a value that is not hex stays as text.
            Assert.Equal(new[] { "Root.Level=7 (GOOD)" }, Values(archive, new DateTime(2024, 1, 1, 0, 0, 0)));
            // The last record reads as BAD for status 0 and as the plain number for 10, whether or
            // not its end bytes are present.
            Assert.Equal(new[] { $"Root.Level=none ({lastQuality})" }, Values(archive, new DateTime(2024, 1, 1, 0, 0, 10)));
        }

        [Fact]
        public async Task APartThatCannotBeReadIsSkipped()
        {
            var communication = TestDevices.Demo();
            // Removing the file of the first part makes that part unreadable. Only the records of
            // the later part remain, so a single time is left.
            communication.StandIn.Files.Remove(StandInDevice.FirstArchivePartFile);

            var archive = await ReadArchiveAsync(communication, "demo");

            Assert.Equal(new[] { new DateTime(2024, 5, 1, 13, 1, 0) }, archive.Data.Keys.ToArray());
        }

        [Fact]
        public async Task ALostDeviceOrAPartThatDoesNotDecryptEndsInDeviceOffline()
        {
            var communication = TestDevices.Demo();
            // The device is read while online, so the service exists and the failures below come
            // only from ReadArchive.
            await communication.RereadDevice("demo", CancellationToken.None);
            var service = communication.GetService<IArchiveService>();

            communication.StandIn.IsOffline = true;
            await Assert.ThrowsAsync<DeviceOfflineException>(() => service.ReadArchive("device"));

            communication.StandIn.IsOffline = false;
            // Sixteen bytes that do not decrypt replace the part after the first. Unlike a missing
            // part, this is not skipped but ends in DeviceOfflineException.
            communication.StandIn.Files[StandInDevice.FirstArchivePartFile + 1] = new byte[16];
            await Assert.ThrowsAsync<DeviceOfflineException>(() => service.ReadArchive("device"));
        }
    }
}
