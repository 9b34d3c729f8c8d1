/*
 * Reads the nodes of a storage container from an offset. The header, properties and descriptors
 * are inputs here, so they have to be read before it.
 */
using System.Collections.Generic;
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IContainerNodeStrategy
    {
        int Lenght { get; }

        List<Node> ReadContainerNode(byte[] storageContainer, int offset, StorageContainerHeader header,
                                     List<NodeProperty>
                                         properties,
                                     List<NodeDescriptor> descriptors);
    }
}
