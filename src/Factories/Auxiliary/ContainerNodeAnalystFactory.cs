using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Interfaces.Auxiliary;
using CommonMxCommunication.Strategies.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;
using BrandResources = Jalmenex.Configurer.Brand.Properties.Resources;

namespace CommonMxCommunication.Factories.Auxiliary
{
    /// <summary>
    /// Supplies the node analyst that gives node identifiers for a protocol version.
    /// </summary>
    public static class ContainerNodeAnalystFactory
    {
        public static IContainerNodeAnalystStrategy GetContainerNodeAnalyst(string protocolVersion)
        {
            switch (protocolVersion)
            {
                // Protocol 3 identifies nodes by their position in the node area only.
                case "3":
                    return new ContainerNodeAnalystVersion1();
                // Later protocols take the identifier from the NameSource modificator when there is one.
                case "4":
                case "4.1":
                    return new ContainerNodeAnalystDef();
                default:
                    throw new VersionException(string.Format(Resources.ConfigurationProtocol_DeviceVersionNotSupportedError, BrandResources.AppTitleMessage));
            }
        }
    }
}
