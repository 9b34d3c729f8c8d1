// Stand-in for the configurator's object model (Configurer.CommonObjects.Helpers): the object
// model's own types that may stand behind an object or interface member of a device (values,
// validators, options), named as known types for DataContract serialization.
using System;
using System.Collections.Generic;
using Configurer.CommonObjects.DataValidators;
using Configurer.CommonObjects.Options;
using Configurer.CommonObjects.ValueTypes;

namespace Configurer.CommonObjects.Helpers
{
    public static class ObjectModelKnownTypes
    {
        public static IReadOnlyList<Type> Types { get; } = new List<Type>
        {
            typeof(FixPoint),
            typeof(EnumValue),
            typeof(NumericValidator<float>),
            typeof(NumericValidator<FixPoint>),
            typeof(NumericValidator<ulong>),
            typeof(NumericValidator<long>),
            typeof(NumericValidator<DateTime>),
            typeof(NumericValidator<TimeSpan>),
            typeof(EnumValidator),
            typeof(CommunicationOption),
            typeof(NetworkCommunicationOption),
            typeof(CurrentIpAddressOption),
            typeof(CurrentTcpPortOption),
            typeof(CommunicationConfigurationOption),
            typeof(NetworkCommunicationConfigurationOption),
            typeof(UARTCommunicationOption),
            typeof(UniversalGatewayRoutesCountOption),
            typeof(UniversalGatewayRouteOption),
            typeof(UniversalGatewayModeOption),
            typeof(ArchiveOption),
            typeof(ArchivingPeriodOption),
            typeof(ArchiveFilesAmountOption),
            typeof(ArchiveVolumeOption),
            typeof(TimeSettingsOption),
            typeof(AdditionalIdOption)
        };
    }
}
