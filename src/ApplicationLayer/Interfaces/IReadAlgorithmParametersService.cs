using System.Threading.Tasks;
using CommonMxCommunication.ApplicationLayer.BoundaryDataObjects;

namespace CommonMxCommunication.ApplicationLayer.Interfaces
{
    /// <summary>
    /// Представляет службу чтения параметров об алгоритме
    /// </summary>
    public interface IReadAlgorithmParametersService
    {
        /// <summary>
        /// Название алгоритма
        /// </summary>
        Task<string> ReadAlgorithmNameAsync();

        /// <summary>
        /// Данные об алгоритме(группа, номер, версия)
        /// </summary>
        Task<AlgorithmParametersData> ReadAdditionalAlgorithmParametersAsync();
    }
}
