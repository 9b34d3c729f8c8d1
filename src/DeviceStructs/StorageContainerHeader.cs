using System.Runtime.InteropServices;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// The 68-byte header of the storage container, mapped straight from the bytes
    /// (little-endian). Offsets count from the header's first byte; the bytes not named here are
    /// reserved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 68)]
    public struct StorageContainerHeader
    {
        private readonly ushort _reserved;

        /// <summary>
        /// Storage container version, byte 2.
        /// </summary>
        public readonly byte Version;

        /// <summary>
        /// Bytes of a node's property index, 1 or 2; also the length of the end-of-node marker.
        /// </summary>
        public readonly byte PropertySize;

        /// <summary>
        /// Bytes of a node's value storage.
        /// </summary>
        public readonly byte NodeValueSize;

        /// <summary>
        /// Bytes of a node's descriptor index, 1 or 2.
        /// </summary>
        public readonly byte DescriptorSize;

        private readonly ushort _reserved2;

        /// <summary>
        /// Offset of the node area, byte 8.
        /// </summary>
        public readonly uint NodeOffset;

        /// <summary>
        /// Offset of the string area, byte 12.
        /// </summary>
        public readonly uint StringOffset;
    }
}
