// Stand-in for the configurator's device information (Configurer.CommonObjects.DeviceInfoClasses):
// a remark collected while a device is read or built, with its severity.
using System.Runtime.Serialization;

namespace Configurer.CommonObjects.DeviceInfoClasses
{
    [DataContract]
    public enum ErrorLevel
    {
        /// <summary>For information only.</summary>
        [EnumMember] Info,
        /// <summary>Reading stopped for a reason that is not a fault, such as a missing password.</summary>
        [EnumMember] NotFail,
        /// <summary>The device was read, but something is missing or doubtful.</summary>
        [EnumMember] Warning,
        /// <summary>Reading the device failed (for example, it disconnected).</summary>
        [EnumMember] Fail,
        /// <summary>The device's data could not be turned into a configuration.</summary>
        [EnumMember] Error
    }

    [DataContract]
    public class AdditionalStatus
    {
        public AdditionalStatus(ErrorLevel errorLevel, string message)
        {
            ErrorLevel = errorLevel;
            Message = message ?? string.Empty;
        }

        [DataMember]
        public ErrorLevel ErrorLevel { get; private set; }

        [DataMember]
        public string Message { get; private set; }

        public override string ToString() => $"{ErrorLevel}: {Message}";
    }
}
