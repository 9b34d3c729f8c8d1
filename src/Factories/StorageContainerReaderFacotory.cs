/*
 * Assembles the reader strategy for a device storage container, and only container version 1 is
 * handled. For it, the configuration container and node analyst are built from the protocol
 * version string. The header, property, descriptor, node and string area readers are built from
 * the container version. The node area also takes the analyst, and the string area also takes the
 * protocol version. All of them go, with the additional statuses, into
 * StorageContainerReaderVersion1. Any other version throws VersionException.
 */
using System.Collections.Generic;
using Configurer.CommonObjects.DeviceInfoClasses;
using CommonMxCommunication.Factories.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Interfaces;
using CommonMxCommunication.Strategies;
using BrandResources = Jalmenex.Configurer.Brand.Properties.Resources;

namespace CommonMxCommunication.Factories
{
    internal static class StorageContainerReaderFacotory
    {
        internal static IStorageContainerReaderStrategy GetStorageContainerReader(int version, List<AdditionalStatus> additionalStatuses, string protocolVersion)
        {
            if (version == 1)
            {
                var configurationContainer = ConfigurationContainerFactory.GetConfigurationContainer(protocolVersion);
                var containerHeader = ContainerAreaFactory.GetContainerHeader(version);
                var containerProperty = ContainerAreaFactory.GetContainerProperty(version);
                var containerDescriptor = ContainerAreaFactory.GetContainerDescriptor(version);
                // The analyst has to exist before the node area is built, since GetContainerNode
                // takes it as an argument.
                var containerNodeAnalyst = ContainerNodeAnalystFactory.GetContainerNodeAnalyst(protocolVersion);
                var containerNode = ContainerAreaFactory.GetContainerNode(version, containerNodeAnalyst);
                var containerString = ContainerAreaFactory.GetContainerString(version, protocolVersion);
                return new StorageContainerReaderVersion1(additionalStatuses, configurationContainer, containerHeader, containerProperty, 
                    containerDescriptor, containerNode, containerString);
            }

            // The message inserts the brand's application title into the not-supported text, and
            // the second argument appends the supported-versions text to the container error text.
            throw new VersionException(string.Format(Resources.ConfigurationProtocol_DeviceVersionNotSupportedError, BrandResources.AppTitleMessage),
                                       Resources.ConfigurationProtocol_ContainerVersionNotSupportedError + Resources.ConfigurationProtocol_ContainerSupportedVersions);
        }
    }
}
