using System.Threading.Tasks;

namespace CommonMxCommunication.ApplicationLayer.Interfaces
{
    /// <summary>
    /// Представляет службу чтения информации о устройстве
    /// </summary>
    public interface IReadDeviceInfoParametersService
    {
        /// <summary>
        /// Чтение имени устройства
        /// </summary>
        Task<string> ReadDeviceNameAsync();

        /// <summary>
        /// Чтение версии прошивки
        /// </summary>
        Task<string> ReadFirmwareVersionAsync();

        /// <summary>
        /// Чтение зав. номера
        /// </summary>
        Task<string> ReadFactoryNumberAsync();

        /// <summary>
        /// Чтение версии протокола
        /// </summary>
        Task<string> ReadProtocolVersionAsync();
    }
}
