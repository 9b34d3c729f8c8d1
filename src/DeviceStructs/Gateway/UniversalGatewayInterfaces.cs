namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Доступные порты УШ
    /// </summary>
    [System.Flags]
    public enum UniversalGatewayInterfaces
    {
        /// <summary>
        /// Подчиненное устройство
        /// </summary>
        ModbusSlave = 0,

        /// <summary>
        /// USB
        /// </summary>
        USB_CDC = 0b1,

        /// <summary>
        /// UNM соединение 1
        /// </summary>
        UNM_TCP1 = 0b10,

        /// <summary>
        /// UNM соединение 2
        /// </summary>
        UNM_TCP2 = 0b100,

        /// <summary>
        /// UNM соединение 3
        /// </summary>
        UNM_TCP3 = 0b1000,

        /// <summary>
        /// UNM соединение 4
        /// </summary>
        UNM_TCP4 = 0b1_0000,

        /// <summary>
        /// Облако
        /// </summary>
        UNM_CLOUD = 0b10_0000,

        /// <summary>
        /// UART 1
        /// </summary>
        UART1 = 0b100_0000,

        /// <summary>
        /// UART 2
        /// </summary>
        UART2_ModbusMaster = 0b1000_0000
    }
}
