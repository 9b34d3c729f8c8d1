/*
 * Device setting identifiers for the universal gateway's mode, routing settings and routes.
 */
namespace CommonMxCommunication.DeviceStructs.Gateway
{
    internal static class UniversalGatewaySettingsUID
    {
        public const int ModeSetting = 2706;
        public const int RoutingSettings = 2663;
        public const int Routes = 2674;
    }
}
