namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Параметры командного интерфейса об архиве
    /// Command interface identifiers for archive settings. The values must match the device.
    /// </summary>
    internal static class ArchiveUID
    {
        public const int ArchivingPeriod = 160;
        public const int FilesAmount = 161;
        public const int Volume = 162;
    }
}
