// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): something
// copied to the configurator's clipboard (a parameter), found again by its Id.
namespace Configurer.CommonObjects.Interfaces
{
    public interface IClipboardItem
    {
        object Id { get; }

        object GetValue();
    }
}
