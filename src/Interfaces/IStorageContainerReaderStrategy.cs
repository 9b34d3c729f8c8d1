/*
 * Internal contract that turns a storage container's bytes into its parsed content tree.
 */
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces
{
    internal interface IStorageContainerReaderStrategy
    {
        StorageContainerContent ReadStorageContainerTree(byte[] storageContainer);
    }
}
