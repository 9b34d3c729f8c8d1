using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.ExtensionMethods
{
    /// <summary>
    /// Enum sizes of a node property, whose ValueSize counts bits for an enum.
    /// </summary>
    public static class NodePropertyExtensions
    {
        /// <summary>
        /// Number of values the bits can hold: 3 bits give 8.
        /// </summary>
        public static uint EnumSize(this NodeProperty property)
        {
            return property.ValueSize >= 32 ? uint.MaxValue : 1u << property.ValueSize;
        }

        /// <summary>
        /// Bytes needed for the bits, rounded up: 12 bits give 2.
        /// </summary>
        public static int EnumLength(this NodeProperty property)
        {
            return (property.ValueSize + 7) / 8;
        }
    }
}
