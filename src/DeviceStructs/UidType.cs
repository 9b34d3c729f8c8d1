using CommonMxCommunication.DeviceStructs.Gateway;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Kinds of nodes, compared with Node.UidType (the UID without its low byte). The values must
    /// match the device.
    /// </summary>
    public enum UidType
    {
        ArchivingPeriod = ArchiveUID.ArchivingPeriod,
        ArchiveFilesAmount = ArchiveUID.FilesAmount,
        ArchiveVolume = ArchiveUID.Volume,

        Module1 = 0x0100,
        XP2Module = 0x0102,
        XP3TcpModule = 0x0103,
        XP4Module1 = 0x0104,
        XP4Module2 = 0x0105,
        XP9ModuleWithEtherNet = 0x0109,
        XP9ModuleWithEtherNetOc = 0x010A,
        XP9ModuleWithEtherNetOcAndNc = 0x010B,

        EthernetAdapter = 0x0200,
        EthernetAdapterWithPoe = 0x0201,
        EthernetAdapterWithPoeOc = 0x0202,
        EthernetAdapterWithCom = 0x0203,
        EthernetAdapterWithComOc = 0x0204,
        EthernetAdapterWithComPoe = 0x0205,
        MvSOk104EthernetHttpIecAdapter = 0x0210,
        MvSOk104EthernetHttpIecAdapterOc = 0x0211,

        /// <summary>
        /// The gateway's mode setting.
        /// </summary>
        UniversalGateway = UniversalGatewaySettingsUID.ModeSetting,

        /// <summary>
        /// The folder of the gateway's routes.
        /// </summary>
        UniversalGatewayRoutes = UniversalGatewaySettingsUID.Routes
    }
}
