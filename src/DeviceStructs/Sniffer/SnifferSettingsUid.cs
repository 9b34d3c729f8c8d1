/*
 * Holds the single device setting identifier named for the sniffer.
 */
namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    internal static class SnifferSettingsUid
    {
        public const int Sniffer = 0x0012_EF00;
    }
}
