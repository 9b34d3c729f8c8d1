// The device's time (TimeService.GetTimeInfo, SetTime) and its restart
// (RebootService.Reboot), through the concrete communication on the device stand-in.
using System;
using System.Threading;
using System.Threading.Tasks;
using ConfiguratorSide;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;
using Xunit;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;

namespace CommonMxCommunication.Tests
{
    public class TimeAndRebootTests
    {
        /// <summary>The demo's time folder: time to set.</summary>
        private const ushort TimeWriteRegister = 0x0302;

        /// <summary>
        /// Reads the demo device first, so every test starts from a device whose data is already
        /// loaded; the same "demo" string is the password restored later in the restart test.
        /// </summary>
        private static async Task<StandInMxDeviceCommunication> ReadDemoAsync()
        {
            var communication = TestDevices.Demo();
            await communication.RereadDevice("demo", CancellationToken.None);
            return communication;
        }

        [Fact]
        public async Task TheDeviceTimeIsShownInTheDeviceZone()
        {
            var communication = await ReadDemoAsync();

            // The time comes back converted into the device's own zone, not kept in UTC.
            var time = await communication.GetService<ITimeService>().GetTimeInfo();

            // The demo keeps 2024-05-01 12:00 UTC and 180 minutes.
            Assert.Equal(TimeSpan.FromHours(3), time.TimeZone.BaseUtcOffset);
            // 12:00 UTC plus 180 minutes gives 15:00, which shows the stored offset is applied to
            // the reported clock time.
            Assert.Equal(new DateTime(2024, 5, 1, 15, 0, 0), time.DateTime);
        }

        [Fact]
        public async Task ASetTimeAndZoneAreReadBack()
        {
            var communication = await ReadDemoAsync();
            var service = communication.GetService<ITimeService>();
            // A custom zone with a fixed +5 hour offset and no daylight rules, so the read-back
            // offset can be compared exactly.
            var zone = TimeZoneInfo.CreateCustomTimeZone("UTC+05", TimeSpan.FromHours(5), "UTC+05", "UTC+05");

            await service.SetTime(new DeviceTimeInfo(new DateTime(2030, 1, 2, 10, 0, 0), zone));
            var time = await service.GetTimeInfo();

            Assert.Equal(TimeSpan.FromHours(5), time.TimeZone.BaseUtcOffset);
            // Three seconds are added for the writes and the wait before the trigger.
            Assert.Equal(new DateTime(2030, 1, 2, 10, 0, 3), time.DateTime);
        }

        [Fact]
        public async Task ARefusedTimeWriteOrALostDeviceEndsAsOffline()
        {
            var communication = await ReadDemoAsync();
            var service = communication.GetService<ITimeService>();
            var setting = new DeviceTimeInfo(new DateTime(2030, 1, 2), TimeZoneInfo.Utc);

            // With the time write register gone, the write is refused; the refusal still surfaces
            // as DeviceOfflineException, and the inner message names the field and the register.
            communication.StandIn.Registers.Remove(TimeWriteRegister);
            var refused = await Assert.ThrowsAsync<DeviceOfflineException>(() => service.SetTime(setting));
            Assert.Equal(string.Format(Resources.TimeWritingError, "dateTimeRaw", TimeWriteRegister), refused.InnerException.Message);

            // Once the device is offline, both reading and setting the time end in the same
            // exception type.
            communication.StandIn.IsOffline = true;
            await Assert.ThrowsAsync<DeviceOfflineException>(() => service.GetTimeInfo());
            await Assert.ThrowsAsync<DeviceOfflineException>(() => service.SetTime(setting));
        }

        [Fact]
        public async Task TheDeviceTakesTheRestartRequest()
        {
            var communication = await ReadDemoAsync();

            // Reboot is given the communication it should restart.
            await communication.GetService<IRebootService>().Reboot(communication);

            // Exactly one restart request has reached the device.
            Assert.Equal(1, communication.StandIn.Restarts);
        }

        [Fact]
        public async Task AWrongPasswordOrALostDeviceEndsTheRestartAsOffline()
        {
            var communication = await ReadDemoAsync();
            var reboot = communication.GetService<IRebootService>();
            var passwordService = communication.GetService<IPasswordService>();

            // A wrong session password makes the restart fail as offline rather than with a
            // password-specific error.
            passwordService.CurrentSessionPassword = "wrong";
            await Assert.ThrowsAsync<DeviceOfflineException>(() => reboot.Reboot(communication));
            // Restores the right password so that the second failure comes only from the lost
            // device.
            passwordService.CurrentSessionPassword = "demo";
            communication.StandIn.IsOffline = true;
            await Assert.ThrowsAsync<DeviceOfflineException>(() => reboot.Reboot(communication));

            // Neither failed attempt reached the device as a restart.
            Assert.Equal(0, communication.StandIn.Restarts);
        }
    }
}
