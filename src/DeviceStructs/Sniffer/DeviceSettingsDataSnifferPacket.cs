namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// The device settings: the body from byte 2 is the settings data, passed on as it is.
    /// </summary>
    public class DeviceSettingsDataSnifferPacket : SnifferPacket
    {
        public DeviceSettingsDataSnifferPacket(byte[] packet) : base(packet, SnifferFunctionCodes.DeviceSettingsData, HeaderSize)
        {
        }

        public byte[] Data => GetBytesFrom(HeaderSize);
    }
}
