// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// watching the traffic a gateway device passes on, packet by packet.
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface ISnifferService : IDeviceService
    {
        /// <summary>
        /// Switches the device to sniffer mode and holds the link for raw reads.
        /// </summary>
        Task StartSnifferAsync();

        /// <summary>
        /// Lets the link go and switches sniffer mode off.
        /// </summary>
        Task StopSnifferAsync();

        /// <summary>
        /// Lets the link go without talking to the device.
        /// </summary>
        void ReleaseSnifferConnection();

        Task SendPacket(byte[] packet);

        Task<byte[]> ReadPacket(int count);
    }
}
