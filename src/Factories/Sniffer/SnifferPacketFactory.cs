/*
 * Dispatches a raw sniffer packet to the packet class that matches its function code, read from
 * the second byte, and hands the whole array to that constructor. A packet shorter than two bytes
 * is treated as code 0 and goes through the same switch. Any code that matches none of the six
 * cases throws ArgumentOutOfRangeException.
 */
using System;
using CommonMxCommunication.DeviceStructs.Sniffer;
using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.Factories.Sniffer
{
    public static class SnifferPacketFactory
    {
        public static ISnifferPacket DecryptPacket(byte[] packet)
        {
            // For example, a packet {0x01, 0x05} has code 5, and a one-byte packet gives 0.
            int packetType = packet.Length > 1 ? packet[1] : 0;
            switch (packetType)
            {
                case (int)SnifferFunctionCodes.HeartBeat:
                    return new HeartBeatSnifferPacket(packet);
                case (int)SnifferFunctionCodes.StopExchange:
                    return new StopExchangeSnifferPacket(packet);
                case (int)SnifferFunctionCodes.InterceptionSettings:
                    return new InterceptionSettingsSnifferPacket(packet);
                case (int)SnifferFunctionCodes.DeviceSettingsData:
                    return new DeviceSettingsDataSnifferPacket(packet);
                case (int)SnifferFunctionCodes.InitialRequestFromSource:
                    return new InitialRequestFromSourceSnifferPacket(packet);
                case (int)SnifferFunctionCodes.ReceiverResponse:
                    return new ReceiverResponseSnifferPacket(packet);
                default:
                    throw new ArgumentOutOfRangeException(nameof(packetType));
            }
        }
    }
}
