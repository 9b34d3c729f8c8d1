using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Strategies.Auxiliary
{
    /// <summary>
    /// Device-wide modificator constants for the container readers. Kept in this namespace, not in
    /// DeviceStructs, so that it never meets the configurator's Device class.
    /// </summary>
    internal static class Device
    {
        /// <summary>
        /// Header of a name taken from the string area; its length is the length of every such name.
        /// </summary>
        public const byte NameDeviceSourceHeader = (byte)ModificatorHeader.NameDeviceSource;
    }
}
