// Stand-in for the configurator's object model (Configurer.CommonObjects.GatewayClasses): a
// packet the gateway's traffic sniffer reports; the protocol library decodes it.
namespace Configurer.CommonObjects.GatewayClasses
{
    public interface ISnifferPacket
    {
        /// <summary>The packet as it came from the device.</summary>
        byte[] RawData { get; }
    }
}
