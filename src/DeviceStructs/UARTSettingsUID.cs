namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Идентификаторы параметров конфигурирования настроек UART
    /// UART parameter identifiers. The values must match the device, and the numbering is not
    /// contiguous.
    /// </summary>
    internal static class UARTSettingsUID
    {
        public const int DeviceId = 3591;
        public const int BitRate = 111;
        public const int DataBits = 2746;
        public const int Parity = 2748;
        public const int StopBits = 2747;
    }
}
