/*
 * Reads the fixed 68-byte container header at the given offset into a StorageContainerHeader;
 * Lenght reports those 68 bytes so the property table can be read right after it.
 */
using System.Linq;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Interfaces.Auxiliary;


namespace CommonMxCommunication.Strategies.Auxiliary
{
	public class ContainerHeaderVersion1 : IContainerHeaderStrategy
	{
		private const int HeaderLength = 68;
		public int Lenght => HeaderLength;

		public StorageContainerHeader ReadContainerHeader(byte[] storageContainer, int offset)
		{
			return  ArraysHelpers.ByteArrayToStructure<StorageContainerHeader>(storageContainer.Skip(offset).Take(HeaderLength).ToArray());
		}
	}
}
