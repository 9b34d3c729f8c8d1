namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// Heart beat, a request or its answer; it has no body.
    /// </summary>
    public class HeartBeatSnifferPacket : SnifferPacket
    {
        public HeartBeatSnifferPacket(byte[] packet) : base(packet, SnifferFunctionCodes.HeartBeat, HeaderSize)
        {
        }
    }
}
