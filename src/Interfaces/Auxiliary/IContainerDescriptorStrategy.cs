/*
 * Reads node descriptors from a storage container's bytes starting at a given offset, and exposes
 * an integer Length.
 */
using System.Collections.Generic;
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IContainerDescriptorStrategy
    {
        int Length { get; }

        List<NodeDescriptor> ReadContainerDescriptor(byte[] storageContainer, int offset);
    }
}
