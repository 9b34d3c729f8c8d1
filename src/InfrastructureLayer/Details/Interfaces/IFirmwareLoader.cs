/*
 * Contract for updating firmware from a file path, with optional integer progress reports and a
 * success result.
 */
using System.Threading.Tasks;

namespace CommonMxCommunication.InfrastructureLayer.Details.Interfaces
{
    public interface IFirmwareLoader
    {
        Task<bool> UpdateFirmware(string filePath, System.IProgress<int> progress = null);
    }
}
