/*
 * Maps a protocol version string to the reader of the program's container list. Protocols 3, 4 and
 * 4.1 share one reader. Any other string, null included, raises a VersionException with no
 * additional message.
 */
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Interfaces.Auxiliary;
using CommonMxCommunication.Strategies.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;
using BrandResources = Jalmenex.Configurer.Brand.Properties.Resources;

namespace CommonMxCommunication.Factories.Auxiliary
{
    /// <summary>
    /// Supplies the reader of the program's container list for a protocol version.
    /// </summary>
    public static class ContainerFactory
    {
        public static IContainerStrategy GetOffsetContainers(string version)
        {
            switch (version)
            {
                case "3":
                case "4":
                case "4.1":
                    return new ContainerVersion1();
                // Protocol "0", which the archive parser factory accepts, is rejected here.
                default:
                    throw new VersionException(string.Format(Resources.ConfigurationProtocol_DeviceVersionNotSupportedError, BrandResources.AppTitleMessage));
            }
        }
    }
}
