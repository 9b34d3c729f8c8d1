namespace CommonMxCommunication.DeviceStructs.Gateway
{
    internal static class UniversalGatewaySettingsUID
    {
        /// <summary>
        /// Gateway parameter identifiers. The values must match the device.
        /// </summary>
        public const int ModeSetting = 2706;
        public const int RoutingSettings = 2663;
        public const int Routes = 2674;
    }
}
