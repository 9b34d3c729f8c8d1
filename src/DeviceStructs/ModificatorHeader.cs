namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Header bytes of the node modificators kept in the descriptor area of the storage container.
    /// </summary>
    public enum ModificatorHeader : byte
    {
        /// <summary>
        /// One byte of access flags: 0x02 read only, 0x04 read and write, 0x20 operative.
        /// </summary>
        Access = 0x00,

        /// <summary>
        /// Modbus holding register of the value, two bytes little-endian.
        /// </summary>
        InitData = 0x03,

        /// <summary>
        /// Signed one-byte decimal point position of a fixed point value.
        /// </summary>
        PointPosition = 0x05,

        /// <summary>
        /// Default value, sized by the node property.
        /// </summary>
        DefaualtValue = 0x06,

        /// <summary>
        /// Lower limit (for an enum, the lowest item number), sized by the node property.
        /// </summary>
        MinValue = 0x07,

        /// <summary>
        /// Upper limit (for an enum, the highest item number), sized by the node property.
        /// </summary>
        MaxValue = 0x08,

        /// <summary>
        /// One byte naming the preferred view, see DisplayVariantsHeader.
        /// </summary>
        Display = 0x09,

        /// <summary>
        /// Index of the first enum item label in the string area, two bytes little-endian.
        /// </summary>
        StringsStart = 0x0A,

        /// <summary>
        /// Index of the unit label in the string area, two bytes little-endian.
        /// </summary>
        Suffix = 0x0B,

        /// <summary>
        /// One byte of read flags: 0x01 readable.
        /// </summary>
        ReadOnly = 0x0C,

        /// <summary>
        /// Unique identifier of the node, four bytes little-endian.
        /// </summary>
        NameSource = 0x0E,

        /// <summary>
        /// One byte of value flags, see ModificatorsValues.IsArchivable.
        /// </summary>
        Value = 0x0F,

        /// <summary>
        /// Name written in place: the low nibble is the language, a length byte and the text follow.
        /// </summary>
        Name = 0x80,

        /// <summary>
        /// Name taken from the string area: the low nibble is the language, a two-byte index follows.
        /// </summary>
        NameDeviceSource = 0xD0
    }
}
