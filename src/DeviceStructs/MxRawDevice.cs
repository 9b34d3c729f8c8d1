using System.Collections.Generic;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// The decrypted program split up: the whole program, its storage container and the ids of
    /// all its containers.
    /// </summary>
    public class MxRawDevice
    {
        public MxRawDevice(byte[] workingProgram, byte[] storageContainer, IEnumerable<int> containersIds)
        {
            WorkingProgram = workingProgram;
            StorageContainer = storageContainer;
            ContainersIds = containersIds;
        }

        public byte[] WorkingProgram { get; }

        /// <summary>
        /// The storage container, with its 8-byte id and size header.
        /// </summary>
        public byte[] StorageContainer { get; }

        public IEnumerable<int> ContainersIds { get; }
    }
}
