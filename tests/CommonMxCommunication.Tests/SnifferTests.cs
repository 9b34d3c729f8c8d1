// The traffic sniffer (SnifferService) and the decoding of its packets (SnifferPacketFactory).
using System;
using System.IO;
using System.Threading.Tasks;
using CommonMxCommunication.DeviceStructs.Sniffer;
using CommonMxCommunication.Factories.Sniffer;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;
using Xunit;

namespace CommonMxCommunication.Tests
{
    public class SnifferTests
    {
        [Fact]
        public async Task StartsPassesPacketsBothWaysAndStops()
        {
            var communication = TestDevices.Demo();
            await TestDevices.ReadAsync(communication, "demo");
            var sniffer = communication.GetService<ISnifferService>();
            var device = communication.StandIn;

            await sniffer.StartSnifferAsync();
            // Sniffer mode register 0x0600 is set and the link is held for raw exchange.
            Assert.Equal(1, device.Registers[0x0600]);
            await Assert.ThrowsAsync<InvalidOperationException>(() => communication.GetModbusMaster());

            device.EnqueueRaw(new byte[] { 0x01, 0x68, 0x00, 0x40, 0x01, 0x03 });
            var request = Assert.IsType<InitialRequestFromSourceSnifferPacket>(SnifferPacketFactory.DecryptPacket(await sniffer.ReadPacket(6)));
            Assert.Equal(GatewayIOPortMasks.UARTIn, request.Source);
            Assert.Equal(new byte[] { 0x01, 0x03 }, request.Data);
            await sniffer.SendPacket(new byte[] { 0x01, 0x70 });
            Assert.Equal(new byte[] { 0x01, 0x70 }, device.RawReceived);

            await sniffer.StopSnifferAsync();
            Assert.Equal(0, device.Registers[0x0600]);
            await communication.GetModbusMaster();
        }

        [Fact]
        public async Task ALostDeviceEndsInDeviceOfflineAndLeavesTheLinkFree()
        {
            var communication = TestDevices.Demo();
            await TestDevices.ReadAsync(communication, "demo");
            var sniffer = communication.GetService<ISnifferService>();
            communication.StandIn.IsOffline = true;

            // The mode is written before the link is held, and the link is let go before the
            // mode is written, so a failed start or stop leaves the link free.
            await Assert.ThrowsAsync<DeviceOfflineException>(() => sniffer.StartSnifferAsync());
            await communication.GetModbusMaster();
            await communication.LockConnection();
            await Assert.ThrowsAsync<DeviceOfflineException>(() => sniffer.StopSnifferAsync());
            await communication.GetModbusMaster();

            // A packet that cannot be sent gives the link's error.
            await communication.LockConnection();
            await Assert.ThrowsAsync<IOException>(() => sniffer.SendPacket(new byte[] { 0x01, 0x64 }));
            Assert.Empty(communication.StandIn.RawReceived);
        }

        [Fact]
        public void EachTypeByteGivesItsPacketClassAndAnUnknownOneThrows()
        {
            Assert.IsType<HeartBeatSnifferPacket>(SnifferPacketFactory.DecryptPacket(new byte[] { 1, 0x64 }));
            Assert.IsType<StopExchangeSnifferPacket>(SnifferPacketFactory.DecryptPacket(new byte[] { 1, 0x70 }));
            Assert.IsType<DeviceSettingsDataSnifferPacket>(SnifferPacketFactory.DecryptPacket(new byte[] { 1, 0x6E, 9 }));
            Assert.IsType<ReceiverResponseSnifferPacket>(SnifferPacketFactory.DecryptPacket(new byte[] { 1, 0x6A, 0, 1 }));
            // Port masks are two bytes, high byte first: 0x0102 is In8 and UNM connection 0.
            var settings = Assert.IsType<InterceptionSettingsSnifferPacket>(SnifferPacketFactory.DecryptPacket(new byte[] { 1, 0x6C, 0x01, 0x02 }));
            Assert.Equal(GatewayIOPortMasks.In8 | GatewayIOPortMasks.TCP0In, settings.InterceptedPorts);

            Assert.Throws<ArgumentOutOfRangeException>(() => SnifferPacketFactory.DecryptPacket(new byte[] { 1, 0x66 }));
            Assert.Throws<ArgumentOutOfRangeException>(() => SnifferPacketFactory.DecryptPacket(new byte[] { 1 }));
        }
    }
}
