namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Идентификаторы параметров конфигурирования сетевых настроек
    /// Parameter identifiers used by the device. Current values are read-only state, and the
    /// Set values are written.
    /// </summary>
    internal static class NetworkSettingsUID
    {
        public const int CurrentIPAddress = 1073;
        public const int CurrentSubnetMask = 1074;
        public const int CurrentGatewayIPAddress = 1075;
        public const int CurrentTcpPort = 101;
        /// <summary>
        /// Separate identifiers for the Wi-Fi interface.
        /// </summary>
        public const int CurrentIPAddressWiFi = 5299;
        public const int CurrentSubnetMaskWiFi = 5300;
        public const int CurrentGatewayIPAddressWiFi = 5301;
        public const int SetIPAddress = 1070;
        public const int SetSubnetMask = 1071;
        public const int SetGatewayIPAddress = 1072;
        public const int DHCPMode = 1077;
        public const int CloudConnectionMode = 1078;
    }
}
