// Stand-in for the configurator's object model (Configurer.CommonObjects.Options): the options a
// protocol library puts on catalogues and parameters so that the configurator knows what they are
// for. Most are plain marks; some carry a number the configurator needs.
using System.Runtime.Serialization;
using Configurer.CommonObjects.Interfaces;

namespace Configurer.CommonObjects.Options
{
    /// <summary>Settings of a communication interface.</summary>
    [DataContract] public class CommunicationOption : IOption { }

    /// <summary>Settings of a network (Ethernet) interface.</summary>
    [DataContract] public class NetworkCommunicationOption : IOption { }

    /// <summary>The IP address the interface uses now.</summary>
    [DataContract] public class CurrentIpAddressOption : IOption { }

    /// <summary>The TCP port the interface uses now.</summary>
    [DataContract] public class CurrentTcpPortOption : IOption { }

    /// <summary>Configuration of a communication interface.</summary>
    [DataContract] public class CommunicationConfigurationOption : IOption { }

    /// <summary>Configuration of a network interface.</summary>
    [DataContract] public class NetworkCommunicationConfigurationOption : IOption { }

    /// <summary>Settings of a serial (UART) interface.</summary>
    [DataContract] public class UARTCommunicationOption : IOption { }

    /// <summary>The universal gateway's routing table.</summary>
    [DataContract]
    public class UniversalGatewayRoutesCountOption : IOption
    {
        /// <summary>How many routes the table holds.</summary>
        [DataMember] public int RoutesCount { get; set; }
    }

    /// <summary>One route of the universal gateway's routing table.</summary>
    [DataContract] public class UniversalGatewayRouteOption : IOption { }

    /// <summary>The universal gateway's mode.</summary>
    [DataContract] public class UniversalGatewayModeOption : IOption { }

    /// <summary>The value is kept in the device's archive.</summary>
    [DataContract]
    public class ArchiveOption : IOption
    {
        /// <summary>The size of the archived value in bytes.</summary>
        [DataMember] public int ValueSize { get; set; }
    }

    /// <summary>The archiving period.</summary>
    [DataContract] public class ArchivingPeriodOption : IOption { }

    /// <summary>The number of archive files.</summary>
    [DataContract] public class ArchiveFilesAmountOption : IOption { }

    /// <summary>The archive's volume.</summary>
    [DataContract] public class ArchiveVolumeOption : IOption { }

    /// <summary>The device's time settings.</summary>
    [DataContract] public class TimeSettingsOption : IOption { }

    /// <summary>The device's own identifier of the element.</summary>
    [DataContract]
    public class AdditionalIdOption : IOption
    {
        public AdditionalIdOption(int id)
        {
            Id = id;
        }

        [DataMember] public int Id { get; private set; }
    }
}
