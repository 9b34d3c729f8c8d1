using System;
using System.Linq;
using Configurer.CommonObjects.GatewayClasses;

namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// A data block of the sniffer exchange. Byte 0 is the device address and byte 1 the
    /// function code (SnifferFunctionCodes); the body follows from byte 2.
    /// </summary>
    public abstract class SnifferPacket : ISnifferPacket
    {
        /// <summary>
        /// Address and function code.
        /// </summary>
        protected const int HeaderSize = 2;

        /// <summary>
        /// A port mask takes two bytes, high byte first, since In8 needs nine bits.
        /// </summary>
        protected const int PortMaskSize = 2;

        /// <summary>
        /// Throws ArgumentException when the packet is shorter than minLength or carries
        /// another function code.
        /// </summary>
        protected SnifferPacket(byte[] packet, SnifferFunctionCodes functionCode, int minLength)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }
            if (packet.Length < Math.Max(minLength, HeaderSize))
            {
                throw new ArgumentException($"A {functionCode} packet takes at least {Math.Max(minLength, HeaderSize)} bytes, got {packet.Length}.", nameof(packet));
            }
            if (packet[1] != (byte)functionCode)
            {
                throw new ArgumentException($"Function code 0x{packet[1]:X2} is not {functionCode}.", nameof(packet));
            }
            RawData = packet;
        }

        /// <inheritdoc />
        public byte[] RawData { get; }

        public byte Address => RawData[0];

        public SnifferFunctionCodes FunctionCode => (SnifferFunctionCodes)RawData[1];

        protected GatewayIOPortMasks GetPortMask(int offset)
        {
            return (GatewayIOPortMasks)((RawData[offset] << 8) | RawData[offset + 1]);
        }

        protected byte[] GetBytesFrom(int offset)
        {
            return RawData.Skip(offset).ToArray();
        }
    }
}
