// The password change (PasswordService.UpdatePassword) and the status info
// (InfoService.GetDeviceInfo), through the concrete communication on the device stand-in.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ConfiguratorSide;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;
using Xunit;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;

namespace CommonMxCommunication.Tests
{
    /// <summary>
    /// Password and status-info tests. Each test first reads a device, then takes the service from
    /// that communication.
    /// </summary>
    public class InfoAndPasswordTests
    {
        private static async Task<StandInMxDeviceCommunication> ReadDemoAsync()
        {
            var communication = TestDevices.Demo();
            await communication.RereadDevice("demo", CancellationToken.None);
            return communication;
        }

        /// <summary>
        /// One expected info row as a (name, value, quality) triple. Quality defaults to null, so a
        /// row expected without quality must have null as its third item to be equal.
        /// </summary>
        private static Tuple<string, string, string> Row(string name, string value, string quality = null) =>
            Tuple.Create(name, value, quality);

        [Fact]
        public async Task TheNewPasswordReachesTheDeviceAndTheSession()
        {
            var communication = await ReadDemoAsync();
            var passwordService = communication.GetService<IPasswordService>();

            // The first argument is the new password and the second the current one, as the
            // asserts below show.
            await passwordService.UpdatePassword("пароль2", "demo");

            Assert.Equal("пароль2", communication.StandIn.Password);
            Assert.Equal("пароль2", passwordService.CurrentSessionPassword);
            // A fresh read with the new password yields a catalogue. ReadConfigurationTests shows
            // that a wrong password leaves it null.
            Assert.NotNull((await TestDevices.ReadAsync(communication, "пароль2")).RootParameterCatalogue);
        }

        [Fact]
        public async Task AWrongOldPasswordOrALostDeviceKeepsBothPasswords()
        {
            var communication = await ReadDemoAsync();
            var passwordService = communication.GetService<IPasswordService>();

            // A wrong current password is rejected with ArgumentException before going offline.
            // Offline is set only afterwards, so the second call uses the right password and
            // reaches the offline path.
            await Assert.ThrowsAsync<ArgumentException>(() => passwordService.UpdatePassword("new", "wrong"));
            communication.StandIn.IsOffline = true;
            await Assert.ThrowsAsync<DeviceOfflineException>(() => passwordService.UpdatePassword("new", "demo"));

            // Neither failure may change the session password or the device's password.
            Assert.Equal("demo", passwordService.CurrentSessionPassword);
            Assert.Equal("demo", communication.StandIn.Password);
        }

        [Fact]
        public async Task TheStatusFileGivesTheMainRowsAndTheParametersRows()
        {
            var communication = await ReadDemoAsync();

            var info = await communication.GetService<IInfoService>().GetDeviceInfo();

            // MainInfo has exactly these four rows, in this order, named by localized titles and
            // with null quality. Both the time and the Temperature value below are formatted with
            // ToString under the current culture, so expected and actual match on any culture.
            Assert.Equal(new[]
            {
                Row(Resources.DeviceNameInfo, "MX demo controller"),
                Row(Resources.SoftwareVersionInfo, "2.4.1"),
                Row(Resources.SerialNumberInfo, "MXD-000123"),
                Row(Resources.ConfigurationProtocol_TimeInfo, new DateTime(2024, 5, 1, 12, 0, 0).ToString()),
            }, info.MainInfo.ToArray());
            // AdditionalInfo keeps the row names from the status file. Only Temperature carries a
            // quality text (the bad-quality one); the other rows have null.
            Assert.Equal(new[]
            {
                Row("Modbus address", "1"),
                Row("Temperature", 22.75f.ToString(), Resources.ConfigurationProtocol_StatusBadQuality),
                Row("Uptime", "86400"),
            }, info.AdditionalInfo.ToArray());
        }

        /// <summary>
        /// Runs once with utf-8 named in the status tag and once with no encoding. The Cyrillic
        /// name and the numero sign must come back the same both times.
        /// </summary>
        [Theory]
        [InlineData(" encoding='utf-8'")]
        [InlineData("")] // no encoding named: code page 1251
        public async Task TheRowsAreReadInTheEncodingTheFirstLineNames(string encoding)
        {
            // A minimal device: a status file of four semicolon-separated lines, then a root
            // folder with one parameter.
            var communication = TestDevices.Connect(
                $"<status{encoding}>Device name;Котёл №1;1\nSoftware version;1.0;1\nSerial number;T-1;1\nTime;00000000;1</status>" +
                "<folder name='Root' uid='1' access='rw'><parameter name='P' uid='2' register='0x10' value='0'/></folder>");
            // TestDevices.Password is the password that Describe writes into the device.
            await communication.RereadDevice(TestDevices.Password, CancellationToken.None);

            var info = await communication.GetService<IInfoService>().GetDeviceInfo();

            Assert.Equal("Котёл №1", info.MainInfo[0].Item2);
        }

        [Fact]
        public async Task AShortStatusFileOrALostDeviceFails()
        {
            // This status file has only two lines, where the other tests have four, and
            // GetDeviceInfo rejects it with ArgumentException.
            var communication = TestDevices.Connect("<status>Device name;D;1\nSoftware version;1.0;1</status>" +
                "<folder name='Root' uid='1' access='rw'><parameter name='P' uid='2' register='0x10' value='0'/></folder>");
            await communication.RereadDevice(TestDevices.Password, CancellationToken.None);
            var service = communication.GetService<IInfoService>();

            await Assert.ThrowsAsync<ArgumentException>(() => service.GetDeviceInfo());
            // Offline is set after the first failure, so the second call checks the offline path
            // separately.
            communication.StandIn.IsOffline = true;
            await Assert.ThrowsAsync<DeviceOfflineException>(() => service.GetDeviceInfo());
        }
    }
}
