namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// Bit masks that can be combined. MSlaveOut is zero and cannot be tested as a flag.
    /// </summary>
    public enum GatewayIOPortMasks
    {
        MSlaveOut = 0,
        USBIn = 0b0000_0001,
        TCP0In = 0b0000_0010, // Канал UNM-соединения 0
        TCP1In = 0b0000_0100, // Канал UNM-соединения 1
        TCP2In = 0b0000_1000, // Канал UNM-соединения 2
        TCP3In = 0b0001_0000, // Канал UNM-соединения 3
        CloudIn = 0b0010_0000, // Канал UNM-облако
        UARTIn = 0b0100_0000, // Канал UART-порт 1
        UART2In = 0b1000_0000, // Канал UART-порт 2
        In8 = 0b1_0000_0000 // Резерв 8
    }
}
