// Reading a device's configuration (DeviceModbusConnection.ReadConfigurationAsync).
using System;
using System.Linq;
using System.Threading.Tasks;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.ValueTypes;
using Xunit;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;

namespace CommonMxCommunication.Tests
{
    /// <summary>
    /// Reads whole device configurations through TestDevices.ReadAsync and checks what the read
    /// produced.
    /// </summary>
    public class ReadConfigurationTests
    {
        [Fact]
        public async Task ReadsTheDemoDeviceWithItsValuesAndServices()
        {
            var communication = TestDevices.Demo();

            var device = await TestDevices.ReadAsync(communication, "demo");

            Assert.Equal("MX demo controller", device.DeviceName);
            // Statuses below Fail level are allowed here; only Fail and worse would break the
            // read.
            Assert.DoesNotContain(device.Statuses, status => status.ErrorLevel >= ErrorLevel.Fail);
            // The subcatalogues must come in this order.
            Assert.Equal(new[] { "Settings", "Measurements", "Clock", "Archive", "Gateway" },
                device.RootParameterCatalogue.SubCatalogues.Select(catalogue => catalogue.Name));
            // ToDictionary throws on duplicate keys, so this relies on the demo device's parameter
            // names being unique.
            var values = device.AllDeviceParameters.ToDictionary(parameter => parameter.Name, parameter => parameter.Value);
            Assert.Equal(1ul, values["Modbus address"]);
            // Compared by its string form, so only the value's ToString must give 19200.
            Assert.Equal("19200", values["Baud rate"].ToString());
            Assert.Equal("Boiler room", values["Device label"]);
            Assert.Equal(new FixPoint(215, 1), values["Setpoint"]);
            Assert.Equal(-3L, values["Calibration offset"]);
            Assert.Equal(new DateTime(2024, 3, 15), values["Service date"]);
            Assert.Equal(TimeSpan.FromMinutes(5), values["Filter time"]);
            Assert.Equal(22.75f, values["Temperature"]);
            Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 0), values["Last start"]);
            // Subset requires these five service names to be among the keys; other services may be
            // offered too.
            Assert.Subset(communication.GetServices().Keys.ToHashSet(), new[] { "IProtocolInfoService", "ITimeService",
                "IArchiveService", "IUniversalGatewayService", "ISnifferService" }.ToHashSet());
        }

        [Fact]
        public async Task AWrongPasswordLeavesThePasswordRequiredStatus()
        {
            // A wrong password does not throw. The read returns a device with a null catalogue and
            // a NotFail status saying that a password is required.
            var device = await TestDevices.ReadAsync(TestDevices.Demo(), "wrong");

            Assert.Null(device.RootParameterCatalogue);
            Assert.Contains(device.Statuses, status => status.ErrorLevel == ErrorLevel.NotFail
                && status.Message == Resources.ConfigurationProtocol_AdditionalInfoPasswordRequired);
        }
    }
}
