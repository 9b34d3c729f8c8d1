// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// raw access to a device link while it is held for the traffic sniffer.
using System.Threading.Tasks;

namespace Configurer.CommonObjects.CommunicationClasses
{
    public interface ISnifferCommunication
    {
        /// <summary>
        /// Holds the link for raw exchange until ReleaseConnection.
        /// </summary>
        Task LockConnection();

        void ReleaseConnection();

        Task WriteDataAsync(byte[] message);

        Task<byte[]> ReadDataAsync();

        Task<byte[]> ReadDataAsync(int count);
    }
}
