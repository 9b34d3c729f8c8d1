/*
 * Hands out one reader for each area of the storage container: header, property, node, descriptor
 * and string. Each reader is built only after the same check that the container version is 1. The
 * string reader also checks the protocol version, so it needs both values. The node reader is
 * given the node analyst that the caller chose for the protocol.
 */
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Interfaces.Auxiliary;
using CommonMxCommunication.Strategies.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;
using BrandResources = Jalmenex.Configurer.Brand.Properties.Resources;

namespace CommonMxCommunication.Factories.Auxiliary
{
    /// <summary>
    /// Supplies the readers of the storage container's areas for a container version; only
    /// version 1 exists.
    /// </summary>
    public static class ContainerAreaFactory
    {
        /// <summary>
        /// The container version passed in is compared with this value; any other number, such as 0
        /// or 2, is rejected before a reader is built.
        /// </summary>
        private const int SupportedVersion = 1;

        public static IContainerHeaderStrategy GetContainerHeader(int version)
        {
            CheckVersion(version);
            return new ContainerHeaderVersion1();
        }

        public static IContainerPropertyStrategy GetContainerProperty(int version)
        {
            CheckVersion(version);
            return new ContainerPropertyVersion1();
        }

        public static IContainerDescriptorStrategy GetContainerDescriptor(int version)
        {
            CheckVersion(version);
            return new ContainerDescriptorVersion1();
        }

        public static IContainerNodeStrategy GetContainerNode(int version, IContainerNodeAnalystStrategy nodeAnalyst)
        {
            CheckVersion(version);
            // The analyst is passed on as given; this factory neither picks it nor checks it.
            return new ContainerNodeVersion1(nodeAnalyst);
        }

        /// <summary>
        /// Every supported protocol version reads the string area the same way.
        /// </summary>
        public static IContainerStringStrategy GetContainerString(int version, string protocolVersion)
        {
            CheckVersion(version);
            switch (protocolVersion)
            {
                case "3":
                case "4":
                case "4.1":
                    return new ContainerStringVersion1();
                default:
                    throw new VersionException(string.Format(Resources.ConfigurationProtocol_DeviceVersionNotSupportedError, BrandResources.AppTitleMessage));
            }
        }

        private static void CheckVersion(int version)
        {
            // Unlike the protocol checks, this exception also carries AdditionalMessage for the
            // log: the container-version error followed by the supported-versions text.
            if (version != SupportedVersion)
                throw new VersionException(string.Format(Resources.ConfigurationProtocol_DeviceVersionNotSupportedError, BrandResources.AppTitleMessage),
                    Resources.ConfigurationProtocol_ContainerVersionNotSupportedError + Resources.ConfigurationProtocol_ContainerSupportedVersions);
        }
    }
}
