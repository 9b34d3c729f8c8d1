namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// Stops the data exchange; it has no body.
    /// </summary>
    public class StopExchangeSnifferPacket : SnifferPacket
    {
        public StopExchangeSnifferPacket(byte[] packet) : base(packet, SnifferFunctionCodes.StopExchange, HeaderSize)
        {
        }
    }
}
