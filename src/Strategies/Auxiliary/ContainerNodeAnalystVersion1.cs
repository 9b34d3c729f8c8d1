/*
 * Each node's identifier is its position in the nodes area, and any name-source bytes are ignored.
 */
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Interfaces.Auxiliary;

namespace CommonMxCommunication.Strategies.Auxiliary
{
    public class ContainerNodeAnalystVersion1 : IContainerNodeAnalystStrategy
    {
        public int GetIdentificator(int position, byte[] nameSourceValue)
        {
            return position;
        }
    }
}
