using Configurer.CommonObjects.ConfigurationClasses;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// One modificator of a node: a header byte and its value bytes. A value type, so a missing
    /// modificator found with FirstOrDefault has a null Value.
    /// </summary>
    public struct NodeModificator
    {
        public NodeModificator(int size, int header, byte[] value)
        {
            Size = size;
            Header = header;
            Value = value;
        }

        /// <summary>
        /// Length of Value in bytes.
        /// </summary>
        public int Size { get; }

        /// <summary>
        /// The header byte, widened to int.
        /// </summary>
        public int Header { get; }

        public byte[] Value { get; }

        /// <summary>
        /// A name modificator, written in place (0x80-0x8F) or taken from the string area
        /// (0xD0-0xDF); the low nibble is the language.
        /// </summary>
        public bool IsLanguage()
        {
            return IsDynamicSize(Header) || IsLinksNameSize(Header);
        }

        /// <summary>
        /// Type of an attribute made from this modificator: values sized by the property share the
        /// parameter's type, flag bytes and indexes are unsigned.
        /// </summary>
        public ElementType GetElementType(ElementType parameterType)
        {
            return IsPropertyBasedSize(Header) ? parameterType : ElementType.Unsigned;
        }

        /// <summary>
        /// A name taken from the string area, whose value is the two-byte string index.
        /// </summary>
        public static bool IsLinksNameSize(int header)
        {
            return (header & 0xF0) == (byte)ModificatorHeader.NameDeviceSource;
        }

        /// <summary>
        /// A name written in place: the header is followed by a length byte, then the text.
        /// </summary>
        public static bool IsDynamicSize(int header)
        {
            return (header & 0xF0) == (byte)ModificatorHeader.Name;
        }

        /// <summary>
        /// Values of the node's own type: default, minimum and maximum.
        /// </summary>
        public static bool IsPropertyBasedSize(int header)
        {
            return header == (byte)ModificatorHeader.DefaualtValue
                   || header == (byte)ModificatorHeader.MinValue
                   || header == (byte)ModificatorHeader.MaxValue;
        }
    }
}
