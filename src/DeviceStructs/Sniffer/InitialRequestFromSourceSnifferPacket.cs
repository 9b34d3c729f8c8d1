namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// A request as a source sent it: bytes 2 and 3 hold the port it came in on (high byte
    /// first), the rest is the intercepted request.
    /// </summary>
    public class InitialRequestFromSourceSnifferPacket : SnifferPacket
    {
        public InitialRequestFromSourceSnifferPacket(byte[] packet) : base(packet, SnifferFunctionCodes.InitialRequestFromSource, HeaderSize + PortMaskSize)
        {
        }

        public GatewayIOPortMasks Source => GetPortMask(HeaderSize);

        public byte[] Data => GetBytesFrom(HeaderSize + PortMaskSize);
    }
}
