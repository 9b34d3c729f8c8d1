namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Программные идентификаторы контейнеров прибора
    /// Program identifiers of device containers. The values must match the device protocol.
    /// </summary>
    internal static class ContainersId
    {
        public const int Time = 0x001E;
        public const int Status = 0x001F;
        public const int Archive = 0x0020;
        public const int Battery = 0x0026;
        /// <summary>
        /// Ethernet
        /// </summary>
        public const int Network = 0x0028;

        /// <summary>
        /// Информация об устройстве
        /// </summary>
        public const int Info = 0x0000;

        /// <summary>
        /// SNMP
        /// </summary>
        public const int Snmp = 0x1130;

        /// <summary>
        /// Универсальный шлюз
        /// </summary>
        public const int UniversalGateway = 0x1104;

        /// <summary>
        /// Modbus TCP и RTU Slave
        /// </summary>
        public const int ModbusSlave = 0x0190;

        /// <summary>
        /// TCP1
        /// </summary>
        public const int UnmTcp = 0x1100;

        /// <summary>
        /// USB CDC
        /// </summary>
        public const int UsbCdc = 0x1000;
    }
}
