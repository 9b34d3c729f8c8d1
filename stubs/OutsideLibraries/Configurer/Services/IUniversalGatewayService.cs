// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// the gateway mode and routing table of a universal gateway device.
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface IUniversalGatewayService : IDeviceService
    {
        /// <summary>
        /// Interface mask of the UART master routes; 0 when the device does not say.
        /// </summary>
        int UartMasterMask { get; }

        /// <summary>
        /// Interface mask of the Ethernet master routes; 0 when the device does not say.
        /// </summary>
        int EthernetMasterMask { get; }

        Task SetMasterConfiguration(ushort mode);

        Task WriteRoutingTableRecord(string record, int recordIndex);

        Task<string> ReadRoutingTableRecord(int recordIndex);
    }
}
