/*
 * A node's identifier is the first four bytes of its name-source value read as a 32-bit integer,
 * or its position when that value is null.
 */
using System;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Interfaces.Auxiliary;

namespace CommonMxCommunication.Strategies.Auxiliary
{
    public class ContainerNodeAnalystDef : IContainerNodeAnalystStrategy
    {
        public int GetIdentificator(int position, byte[] nameSourceValue)
        {
            
            if (nameSourceValue != null)
            {
                return BitConverter.ToInt32(nameSourceValue, 0);
            }
            return position;
        }
    }
}
