// The universal gateway's mode and routing table (UniversalGatewayService) and the
// factories that sort a routing record's fields.
using System.Text;
using System.Threading.Tasks;
using CommonMxCommunication.DeviceStructs.Gateway;
using CommonMxCommunication.Factories.Gateway;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;
using Xunit;

namespace CommonMxCommunication.Tests
{
    public class GatewayTests
    {
        [Fact]
        public async Task SetsTheModeAndWritesAndReadsARoutingRecord()
        {
            var communication = TestDevices.Demo();
            // The device is read before the gateway service is fetched, so the service works
            // against a read device.
            await TestDevices.ReadAsync(communication, "demo");
            var gateway = communication.GetService<IUniversalGatewayService>();

            await gateway.SetMasterConfiguration(2);
            await gateway.WriteRoutingTableRecord("40;0;1F6;I;N", 0);

            // Mode register 0x0500; the record's 16 bytes from register 0x0501 on.
            var device = communication.StandIn;
            Assert.Equal(2, device.Registers[0x0500]);
            // Eight registers hold 16 bytes, so the 12-character record is padded with four NULs
            // (12 + 4 = 16).
            Assert.Equal("40;0;1F6;I;N\0\0\0\0", Encoding.ASCII.GetString(device.GetBytes(0x0501, 8)));
            // Reading back drops the NUL padding and returns the record exactly as written.
            Assert.Equal("40;0;1F6;I;N", await gateway.ReadRoutingTableRecord(0));
        }

        [Fact]
        public async Task ALostDeviceEndsInDeviceOffline()
        {
            var communication = TestDevices.Demo();
            await TestDevices.ReadAsync(communication, "demo");
            var gateway = communication.GetService<IUniversalGatewayService>();
            // The device goes offline only after the reading, so each gateway call, whether write
            // or read, must end in DeviceOfflineException.
            communication.StandIn.IsOffline = true;

            await Assert.ThrowsAsync<DeviceOfflineException>(() => gateway.SetMasterConfiguration(1));
            await Assert.ThrowsAsync<DeviceOfflineException>(() => gateway.WriteRoutingTableRecord("40;0;1F6;I;N", 0));
            await Assert.ThrowsAsync<DeviceOfflineException>(() => gateway.ReadRoutingTableRecord(0));
        }

        [Fact]
        public void RecordFieldsAreSortedByTheirForm()
        {
            // Interface: a hex number below 0x100 is a mask, a larger one or a dotted address an IP.
            Assert.Equal("40", Assert.IsType<RouteMask>(RouteInterfaceFactory.Create("40")).Value);
            // C0A80001 is a hex number far above 0xFF, so it is an IP address and is kept as
            // given; "40" is 0x40 = 64, below 0x100, so it is a mask.
            Assert.Equal("C0A80001", Assert.IsType<RouteIpAddress>(RouteInterfaceFactory.Create("C0A80001")).Value);
            Assert.Equal("127.0.0.9", Assert.IsType<RouteIpAddress>(RouteInterfaceFactory.Create("127.0.0.9")).Value);
            // A field that is neither hex nor an address becomes mask "0".
            Assert.Equal("0", Assert.IsType<RouteMask>(RouteInterfaceFactory.Create("none")).Value);

            Assert.Equal("1F6", RoutePortFactory.Create("1F6").Value);
            // A port that is not a hex number becomes "0".
            Assert.Equal("0", RoutePortFactory.Create("port").Value);

            // Slave id: hex digits first, then the letters I, S and G; anything else is 0.
            Assert.Equal("0A", Assert.IsType<RouteSlaveIdDigitValue>(RouteSlaveIdFactory.Create("0A")).Value);
            Assert.Equal("G", Assert.IsType<RouteSlaveIdLetterValue>(RouteSlaveIdFactory.Create("G")).Value);
            // X is neither a hex digit nor one of I, S or G, so it becomes the digit value "0".
            Assert.Equal("0", Assert.IsType<RouteSlaveIdDigitValue>(RouteSlaveIdFactory.Create("X")).Value);
        }

        [Fact]
        public async Task TheIncomingMaskComesFromTheDeviceElseFromTheGatewayProperties()
        {
            // A main Ethernet master and two more give the Ethernet mask 0b111; there is no UART master.
            var communication = TestDevices.Connect(
                @"<folder name='Root' uid='0x0100'>
                    <folder name='Ethernet' kind='0x1000' uid='0x0200' />
                    <folder name='Master 1' kind='0x1100' uid='0x0300' />
                    <folder name='Master 2' kind='0x1100' uid='0x0301' />
                    <folder name='Gateway' kind='0x1104' uid='0x110400'>
                      <parameter name='Gateway mode' uid='0x0A9200' type='unsigned' size='2' register='0x10' value='0' />
                    </folder>
                  </folder>");
            await TestDevices.ReadAsync(communication, TestDevices.Password);
            var gateway = communication.GetService<IUniversalGatewayService>();
            // Loads the gateway properties used as the fallback when the device has no master of
            // the asked kind.
            UniversalGatewayPropertiesManager.Deserialize();

            // Three Ethernet folders (kinds 0x1000 and twice 0x1100) set three bits: 0b111 = 7.
            Assert.Equal(7, RouteInterfaceInFactory.Create(gateway, "MX200", typeof(EthernetMasterRoute)));
            // The device has no UART master, so the value comes from the properties for MX200.
            Assert.Equal(0x40, RouteInterfaceInFactory.Create(gateway, "MX200", typeof(UARTMasterRoute)));
            // The properties give MX100 no UART mask, so the result is 0.
            Assert.Equal(0, RouteInterfaceInFactory.Create(gateway, "MX100", typeof(UARTMasterRoute)));
            // A type that is not a master route gives 0.
            Assert.Equal(0, RouteInterfaceInFactory.Create(gateway, "MX200", typeof(RouteMask)));
        }
    }
}
