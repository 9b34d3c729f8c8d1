// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// the outcome of checking whether the device at a communication's address is the expected one.
namespace Configurer.CommonObjects.CommunicationClasses
{
    public enum DeviceOnlineStatus
    {
        /// <summary>No device answered, or it is not of the expected kind.</summary>
        NotFound,
        /// <summary>The same device as the one stored.</summary>
        Identical,
        /// <summary>A device answered but its configuration differs from the stored one.</summary>
        Different,
        /// <summary>A device answered but its configuration could not be read.</summary>
        UnableToRead,
        /// <summary>The expected kind of device runs another algorithm or algorithm version.</summary>
        AlgorithmDoesNotMatch
    }
}
