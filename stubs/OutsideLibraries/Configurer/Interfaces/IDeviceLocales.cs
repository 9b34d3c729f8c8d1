// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): an element
// (catalogue or parameter) whose name the device gives in one or more languages.
namespace Configurer.CommonObjects.Interfaces
{
    public interface IDeviceLocales
    {
        /// <summary>
        /// The device's language codes for this element's name, in ascending order.
        /// </summary>
        int[] Locales { get; }

        string Name { get; }

        /// <summary>
        /// The name used when the device gives none: the element's position.
        /// </summary>
        string NoName { get; }

        /// <summary>
        /// The names from the top catalogue down to this element, joined with dots.
        /// </summary>
        string FullName { get; }

        void UpdateName(string name);
    }
}
