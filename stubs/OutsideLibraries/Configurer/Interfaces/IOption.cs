// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): a mark the
// protocol library puts on a catalogue or parameter to tell the configurator what it is for
// (network settings, gateway routes, archive, time...). The option classes are in
// Configurer.CommonObjects.Options.
namespace Configurer.CommonObjects.Interfaces
{
    public interface IOption
    {
    }
}
