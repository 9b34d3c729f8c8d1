using System.Runtime.InteropServices;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// One 4-byte record of the property area, mapped straight from the bytes (little-endian):
    /// bytes 0-1 the value size (a folder's kind), byte 2 the value type, byte 3 the flags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NodeProperty
    {
        private const byte FolderFlag = 0x01;
        private const byte WriteOnlyFlag = 0x02;

        private readonly ushort _value;
        private readonly byte _valueType;
        private readonly byte _flags;

        /// <summary>
        /// Value size in bytes; for an enum, in bits.
        /// </summary>
        public ushort ValueSize => _value;

        public ValueTypes ValueType => (ValueTypes)_valueType;

        /// <summary>
        /// The record without its flags: size plus type shifted by 16. For a folder it is the
        /// folder's kind, such as a container id.
        /// </summary>
        public int FullValue => _value | (_valueType << 16);

        public bool IsFolder => (_flags & FolderFlag) != 0;

        public bool IsWriteOnly => (_flags & WriteOnlyFlag) != 0;
    }
}
