// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): pastes the
// clipboard's values into a device; a protocol library supplies it.
using Configurer.CommonObjects.ProjectClasses;

namespace Configurer.CommonObjects.Interfaces
{
    public interface IDevicePasteHelper
    {
        /// <summary>
        /// Returns wasPasted, or true when a value was pasted.
        /// </summary>
        bool PasteFromClipboard(Device device, bool wasPasted);
    }
}
