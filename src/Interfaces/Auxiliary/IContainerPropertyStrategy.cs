/*
 * Reads the node properties of a storage container's bytes starting at a given offset.
 */
using System.Collections.Generic;
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IContainerPropertyStrategy
    {
        int Lenght { get; }

        List<NodeProperty> ReadContainerProperty(byte[] storageContainer, int offset);
    }
}
