/*
 * Maps a protocol version string to the reader that finds the header inside the storage container.
 * Protocols 3, 4 and 4.1 share one reader. Any other string, null included, raises a
 * VersionException whose message names the application title.
 */
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Interfaces.Auxiliary;
using CommonMxCommunication.Strategies.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;
using BrandResources = Jalmenex.Configurer.Brand.Properties.Resources;

namespace CommonMxCommunication.Factories.Auxiliary
{
    /// <summary>
    /// Supplies the reader that finds the header inside the storage container for a protocol
    /// version.
    /// </summary>
    public static class ConfigurationContainerFactory
    {
        public static IConfigurationContainerStrategy GetConfigurationContainer(string version)
        {
            switch (version)
            {
                // The cases compare exact text, so "4.0" or " 4" falls to the default and is
                // rejected.
                case "3":
                case "4":
                case "4.1":
                    return new ConfigurationContainerVersion1();
                default:
                    throw new VersionException(string.Format(Resources.ConfigurationProtocol_DeviceVersionNotSupportedError, BrandResources.AppTitleMessage));
            }
        }
    }
}
