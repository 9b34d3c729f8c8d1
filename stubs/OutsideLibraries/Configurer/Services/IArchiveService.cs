// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// reading the archive the device keeps.
using System.Threading.Tasks;
using Configurer.CommonObjects.ArchiveClasses;
using Configurer.CommonObjects.CommunicationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface IArchiveService : IDeviceService
    {
        /// <summary>
        /// Reads the device's archive; source names where the archive came from.
        /// </summary>
        Task<Archive> ReadArchive(string source);
    }
}
