namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Представляет типы значений
    /// Numeric codes must match the device's type codes. For Enum, the value length is given in
    /// bits.
    /// </summary>
    public enum ValueTypes
    {
        Float = 0x00,

        FixPointFloat = 0x01,

        Unsigned = 0x02,

        Signed = 0x03,

        Enum = 0x04,

        DateTime = 0x05,

        Date = 0x06,

        Time = 0x07,

        String = 0x08,

        Stream = 0x09
    }
}
