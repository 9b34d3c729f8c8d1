namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// The configured interception settings: bytes 2 and 3 hold the mask of the intercepted
    /// ports, high byte first.
    /// </summary>
    public class InterceptionSettingsSnifferPacket : SnifferPacket
    {
        public InterceptionSettingsSnifferPacket(byte[] packet) : base(packet, SnifferFunctionCodes.InterceptionSettings, HeaderSize + PortMaskSize)
        {
        }

        /// <summary>
        /// Combination of GatewayIOPortMasks; MSlaveOut (0) means none.
        /// </summary>
        public GatewayIOPortMasks InterceptedPorts => GetPortMask(HeaderSize);
    }
}
