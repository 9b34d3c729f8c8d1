/*
 * Reads a StorageContainerHeader from a storage container's bytes at a given offset.
 */
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IContainerHeaderStrategy
    {
        int Lenght { get; }

        StorageContainerHeader ReadContainerHeader(byte[] storageContainer, int offset);
    }
}
