// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): a time-out
// setting the user edits in the configurator's settings.
namespace Configurer.CommonObjects.Interfaces
{
    public interface ITimeout
    {
        /// <summary>
        /// Milliseconds.
        /// </summary>
        int Value { get; set; }

        bool IsValid { get; }

        /// <summary>
        /// Keeps the value for the next start.
        /// </summary>
        void SaveChanges();
    }
}
