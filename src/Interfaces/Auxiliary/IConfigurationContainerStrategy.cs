/*
 * Contract for extracting configuration bytes from a storage container and locating its header
 * position.
 */
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IConfigurationContainerStrategy
    {
        byte[] ReadConfiguration(byte[] storageContainer);

        int HeaderPosition(byte[] storageContainer);
    }
}
