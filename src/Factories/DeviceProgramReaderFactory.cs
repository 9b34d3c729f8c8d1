/*
 * Creates the device program reader for a protocol version, pairing the offset-container strategy
 * and the configuration-container strategy that their own factories return for that same version
 * string.
 */
using System;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Factories.Auxiliary;
using CommonMxCommunication.Interfaces;
using CommonMxCommunication.Strategies;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Factories {
    public static class DeviceProgramReaderFactory {
        public static IDeviceProgramReaderStrategy GetDevicProgramReader(String version) {
            if (version == "3" || version == "4" || version == "4.1") {
                var containerStrategy = ContainerFactory.GetOffsetContainers(version);
                var contentStrategy = ConfigurationContainerFactory.GetConfigurationContainer(version);

                return new DeviceReaderVersion1(containerStrategy, contentStrategy);
            }

            // Any other version, including "0" and null, throws a VersionException whose message
            // is the localized unsupported-version text formatted with the application title.
            throw new VersionException(string.Format(Resources.ConfigurationProtocol_DeviceVersionNotSupportedError, Jalmenex.Configurer.Brand.Properties.Resources.AppTitleMessage));
        }
    }
}
