/*
 * Maps integer keys to container offsets within a working program and extracts the container at an
 * offset.
 */
using System.Linq;

namespace CommonMxCommunication.Interfaces.Auxiliary
{
    public interface IContainerStrategy
    {
        ILookup<int, int> ContainersOffsets(byte[] workingProgram);

        byte[] GetContainer(byte[] workingProgram, int offset);
    }
}
