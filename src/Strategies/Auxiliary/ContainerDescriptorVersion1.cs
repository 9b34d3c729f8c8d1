/*
 * Reads the descriptor table: a 16-bit size word at the given offset, then that many bytes of
 * records. Each record is a length byte followed by that many data bytes, and the records are kept
 * in order so that a node's descriptor number can index the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Interfaces.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;


namespace CommonMxCommunication.Strategies.Auxiliary
{
	public class ContainerDescriptorVersion1 : IContainerDescriptorStrategy
	{
		public int Length { get; private set; }
		public List<NodeDescriptor> ReadContainerDescriptor(byte[] storageContainer, int offset)
		{
			var descriptorsAreaSize = BitConverter.ToUInt16((storageContainer.Skip(offset).Take(2).ToArray()), 0);

			// Length includes the size word and is set before parsing, so it is correct even when
			// a record fails.
			Length = descriptorsAreaSize + 2;
			var descriptorsRaws = storageContainer.Skip(offset + 2).Take(descriptorsAreaSize).ToArray();

			var descriptors = new List<NodeDescriptor>();

			var currentPosition = 0;
			try
			{
				while (currentPosition < descriptorsRaws.Length)
				{
					var sizeOfDescriptor = descriptorsRaws[currentPosition];
					descriptors.Add(new NodeDescriptor(descriptorsRaws.Skip(currentPosition + 1).Take(sizeOfDescriptor).ToArray()));
					// With area bytes [3,a,b,c,1,d], the position goes 0, 4, 6 and yields the
					// descriptors [a,b,c] and [d].
					currentPosition += sizeOfDescriptor + 1;
				}
			}
			catch (Exception e)
			{
				throw new ConvertingToConfigFormatException(Resources.ConfigurationProtocol_DescriptorsConstructionError + currentPosition, e);
			}
			return descriptors;
			
		}
	}
}
