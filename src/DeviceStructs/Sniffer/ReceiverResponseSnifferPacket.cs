namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// A receiver's response: bytes 2 and 3 hold the port it came from (high byte first),
    /// the rest is the intercepted response.
    /// </summary>
    public class ReceiverResponseSnifferPacket : SnifferPacket
    {
        public ReceiverResponseSnifferPacket(byte[] packet) : base(packet, SnifferFunctionCodes.ReceiverResponse, HeaderSize + PortMaskSize)
        {
        }

        public GatewayIOPortMasks Receiver => GetPortMask(HeaderSize);

        public byte[] Data => GetBytesFrom(HeaderSize + PortMaskSize);
    }
}
