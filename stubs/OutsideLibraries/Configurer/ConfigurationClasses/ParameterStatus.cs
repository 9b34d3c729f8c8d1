// Stand-in for the configurator's object model (Configurer.CommonObjects.ConfigurationClasses):
// what became of a parameter's last update from the device.
namespace Configurer.CommonObjects.ConfigurationClasses
{
    public enum ParameterUpdateResult
    {
        /// <summary>The value was taken.</summary>
        Success,

        /// <summary>The value was taken, but its validator refuses it.</summary>
        OutOfRange,

        /// <summary>The value is not of the kind the parameter holds; it was not taken.</summary>
        InvalidControlElementValidationType
    }

    /// <summary>
    /// A mark the configurator shows beside a parameter.
    /// </summary>
    public abstract class ParameterStatus
    {
        protected ParameterStatus(string message)
        {
            Message = message ?? string.Empty;
        }

        public string Message { get; }

        public override string ToString() => Message;
    }

    /// <summary>
    /// The parameter's value could not be read or is not valid.
    /// </summary>
    public class ErrorStatus : ParameterStatus
    {
        public ErrorStatus() : this(string.Empty)
        {
        }

        public ErrorStatus(string message) : base(message)
        {
        }
    }
}
