// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): marks the
// protocol library's rebooting manager; the configurator asks nothing of it here.
namespace Configurer.CommonObjects.Interfaces
{
    public interface IRebootingManager
    {
    }
}
