/*
 * Reads the node property table: a 16-bit size word at the given offset, followed by 4-byte
 * records that each become a NodeProperty. Lenght, the size plus the word itself, tells the caller
 * where the table ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Interfaces.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;


// ReSharper disable once CheckNamespace
namespace CommonMxCommunication.Strategies.Auxiliary
{
	public class ContainerPropertyVersion1 : IContainerPropertyStrategy
	{
		public int Lenght { get; private set; }

		List<NodeProperty> IContainerPropertyStrategy.ReadContainerProperty(byte[] storageContainer, int offset)
		{
			var position = 0;
			try
			{
				var propertiesRaw = storageContainer.Skip(offset).ToArray();
				var size = BitConverter.ToInt16(propertiesRaw.Take(2).ToArray(), 0);
				// With size 8, Lenght is 10 and records are read at positions 2 and 6.
				Lenght = size + 2;
				propertiesRaw = propertiesRaw.Take(Lenght).ToArray();
				var propertyStructures = new List<NodeProperty>();
				position = 2;
				// Records are 4 bytes starting after the size word.
				for (; position < size; position += 4)
					propertyStructures.Add(
						ArraysHelpers.ByteArrayToStructure<NodeProperty>(propertiesRaw.Skip(position).Take(4).ToArray()));
				return propertyStructures;
			}
			catch (Exception e)
			{
				// The position of the failing record is appended to the error message.
				throw new ConvertingToConfigFormatException(Resources.ConfigurationProtocol_NodePropertyConstructionError + position, e);
			}
		}
	}
}
