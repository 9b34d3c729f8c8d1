namespace CommonMxCommunication.ApplicationLayer.BoundaryDataObjects
{
    /// <summary>
    /// Хранит данные об алгоритме
    /// </summary>
    public sealed class AlgorithmParametersData
    {
        /// <summary>
        /// Группа алгоритма(для wzBlk41.exe)
        /// </summary>
        public string AlgorithmGroup { get; }

        /// <summary>
        /// Номер алгоритма(для wzBlk41.exe)
        /// </summary>
        public string AlgorithmNumber { get; }

        /// <summary>
        /// Версия алгоритма(для wzBlk41.exe)
        /// </summary>
        public string AlgorithmVersion { get; }

        /// <summary>
        /// Конструктор DTO данных об алгоритме
        /// </summary>
        public AlgorithmParametersData(string algorithmGroup, string algorithmNumber, string algorithmVersion)
        {
            // Values are stored as given. Empty strings mean the read failed.
            AlgorithmGroup = algorithmGroup;
            AlgorithmNumber = algorithmNumber;
            AlgorithmVersion = algorithmVersion;
        }
    }
}
