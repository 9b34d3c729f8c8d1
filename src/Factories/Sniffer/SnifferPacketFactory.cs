using System;
using CommonMxCommunication.DeviceStructs.Sniffer;
using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.Factories.Sniffer
{
    public static class SnifferPacketFactory
    {
        /// <summary>
        /// The second byte selects the packet type; packets shorter than two bytes, or with an
        /// unknown type, throw ArgumentOutOfRangeException.
        /// </summary>
        public static ISnifferPacket DecryptPacket(byte[] packet)
        {
            int packetType = packet.Length > 1 ? packet[1] : 0;
            switch (packetType)
            {
                case 0x64:
                    return new HeartBeatSnifferPacket(packet);
                case 0x70:
                    return new StopExchangeSnifferPacket(packet);
                case 0x6C:
                    return new InterceptionSettingsSnifferPacket(packet);
                case 0x6E:
                    return new DeviceSettingsDataSnifferPacket(packet);
                case 0x68:
                    return new InitialRequestFromSourceSnifferPacket(packet);
                case 0x6A:
                    return new ReceiverResponseSnifferPacket(packet);
                default:
                    throw new ArgumentOutOfRangeException(nameof(packetType));
            }
        }
    }
}
