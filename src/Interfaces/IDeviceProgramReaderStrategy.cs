/*
 * Builds a raw device from a working program and reads a storage container's version number.
 */
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces
{
    public interface IDeviceProgramReaderStrategy
    {
        MxRawDevice GetMxRawDevice(byte[] workingProgram);

        int ReadStorageContainerVersion(byte[] storageContainer);
    }
}
