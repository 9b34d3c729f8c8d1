// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): checks a
// value the user or the device gives an element.
namespace Configurer.CommonObjects.Interfaces
{
    public interface IValidator
    {
        /// <summary>
        /// True when the value may be held; otherwise LastErrorMessage says why not.
        /// </summary>
        bool Validate(object value);

        string LastErrorMessage { get; }
    }
}
