/*
 * Decodes a storage container into its node trees and strings by running the injected section
 * readers in a fixed order. The header is found first, and the property table follows it directly.
 * The descriptor table follows the nodes area, so the nodes area's size word must be read here to
 * locate it. Nodes are read last because they need the header, properties and descriptors, which
 * are kept in fields that each call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configurer.CommonObjects.DeviceInfoClasses;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Interfaces.Auxiliary;

namespace CommonMxCommunication.Strategies
{
	internal class StorageContainerReaderVersion1 : Interfaces.IStorageContainerReaderStrategy
	{
		private StorageContainerHeader _header;
		private List<NodeProperty> _properties;
		private List<NodeDescriptor> _descriptors;
		private readonly List<AdditionalStatus> _additionalStatuses;
		private readonly IContainerHeaderStrategy _headerReader;
		private readonly IContainerPropertyStrategy _propertyReader;
		private readonly IContainerDescriptorStrategy _descriptorReader;
		private readonly IConfigurationContainerStrategy _containerConfig;
		private readonly IContainerNodeStrategy _nodeReader;
		private readonly IContainerStringStrategy _stringReader;
		public StorageContainerReaderVersion1(
			List<AdditionalStatus> additionalStatuses,
			IConfigurationContainerStrategy containerConfig,
			IContainerHeaderStrategy headerReader,
			IContainerPropertyStrategy propertyReader,
			IContainerDescriptorStrategy descriptorReader,
			IContainerNodeStrategy nodeReader,
			IContainerStringStrategy stringReader)
		{
			_containerConfig = containerConfig;
			_additionalStatuses = additionalStatuses;
			_headerReader = headerReader;
			_propertyReader = propertyReader;
			_descriptorReader = descriptorReader;
			_nodeReader = nodeReader;
			_stringReader = stringReader;
		}

		public StorageContainerContent ReadStorageContainerTree(byte[] storageContainer)
		{

			var headerPosition = _containerConfig.HeaderPosition(storageContainer);

			_header = _headerReader.ReadContainerHeader(storageContainer, headerPosition);
			// The properties start right after the header, and the header's length comes from the
			// header reader.
			_properties = _propertyReader.ReadContainerProperty(storageContainer, headerPosition + _headerReader.Lenght);

			var nodesAreaSize = BitConverter.ToInt16(storageContainer.Skip((int)_header.NodeOffset + headerPosition).Take(2).ToArray(), 0);

			// With headerPosition 214, NodeOffset 100 and a nodes area of 50 bytes, the
			// descriptors start at 100 + 2 + 50 + 214 = 366.
			var descriptorOffset = _header.NodeOffset + 2 + nodesAreaSize + headerPosition;

			_descriptors = _descriptorReader.ReadContainerDescriptor(storageContainer, (int)descriptorOffset);

			// StringOffset, like NodeOffset, is counted from the header position.
			var strings = _stringReader.ReadContainerStrings(storageContainer, (int) (headerPosition + _header.StringOffset));

			var container = new StorageContainerContent(
				_nodeReader.ReadContainerNode(storageContainer,(int)(headerPosition + _header.NodeOffset), _header, _properties, _descriptors),
				strings.Strings,
				strings.RawStrings);

			return container;
		}
	}
}
