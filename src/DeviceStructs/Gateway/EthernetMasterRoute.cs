namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Route kind of the Ethernet master. RouteInterfaceInFactory looks its incoming interface mask up
    /// by this class name, in the gateway service or in GatewayProperties.xml.
    /// </summary>
    public class EthernetMasterRoute
    {
    }
}
