/*
 * Reads a storage container's string collection starting at a given byte offset.
 */
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IContainerStringStrategy
    {
        StructContainerStringCollection ReadContainerStrings(byte[] storageContainer, int offset);
    }
}
