namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// First byte of the Display modificator. The value 3 (float with error codes) and 4 (string or
    /// multilingual) are tested as plain numbers by their readers.
    /// </summary>
    public enum DisplayVariantsHeader : byte
    {
        Default = 0x00,

        Ip = 0x01,

        Time = 0x02,

        TimeStamp = 0x05
    }
}
