// Stand-in for the configurator's object model (Configurer.CommonObjects.GatewayClasses): the
// parts of a universal gateway's route (the interface it leads to, the port, the slave id) as
// the configurator edits them; the protocol library supplies the classes.
namespace Configurer.CommonObjects.GatewayClasses
{
    /// <summary>
    /// The interface a route leads to: a mask of interfaces or an IP address.
    /// </summary>
    public interface IRouteInterface
    {
        /// <summary>The text as the device's routing table holds it.</summary>
        string Value { get; }
    }

    public interface IRoutePort
    {
        /// <summary>The text as the device's routing table holds it.</summary>
        string Value { get; }
    }

    /// <summary>
    /// The slave id of a route: a number or a letter with a special meaning.
    /// </summary>
    public interface IRouteSlaveId
    {
        /// <summary>The text as the device's routing table holds it.</summary>
        string Value { get; }
    }
}
