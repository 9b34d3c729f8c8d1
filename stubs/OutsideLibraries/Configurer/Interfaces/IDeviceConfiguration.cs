// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): a device
// configuration offered to the user (for example one found in the local configuration folders).
namespace Configurer.CommonObjects.Interfaces
{
    public interface IDeviceConfiguration
    {
        string Id { get; }

        string Name { get; }

        string Group { get; }

        string Version { get; }
    }
}
