using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Interfaces.Auxiliary;
using CommonMxCommunication.Strategies.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;
using BrandResources = Jalmenex.Configurer.Brand.Properties.Resources;

namespace CommonMxCommunication.Factories.Auxiliary
{
    /// <summary>
    /// Supplies the archive file parser for a protocol version.
    /// </summary>
    public static class ContainerArchiveParserFactory
    {
        public static IArchiveParser GetContainerArchiveParser(string version)
        {
            switch (version)
            {
                case "0":
                case "3":
                case "4":
                    return new ArchiveVladParserVersion1();
                // Version 4.1 may end a record with either CR or LF.
                case "4.1":
                    return new ArchiveParserVersion2();
                default:
                    throw new VersionException(string.Format(Resources.ConfigurationProtocol_DeviceVersionNotSupportedError, BrandResources.AppTitleMessage));
            }
        }
    }
}
