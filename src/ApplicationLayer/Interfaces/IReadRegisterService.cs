using System.Threading.Tasks;

namespace CommonMxCommunication.ApplicationLayer.Interfaces
{
    /// <summary>
    /// Представляет службу чтения по регистру
    /// </summary>
    public interface IReadRegisterService
    {
        /// <summary>
        /// Чтение
        /// </summary>
        Task<string> ReadAsync(ushort registerAddress, ushort length);
    }
}
