namespace CommonMxCommunication.ApplicationLayer.BoundaryDataObjects
{
    /// <summary>
    /// Считанные из устройства параметры
    /// </summary>
    public class DeviceParametersData
    {
        /// <summary>
        /// Имя устройства
        /// </summary>
        public string DeviceName { get; }

        /// <summary>
        /// Версия ПО
        /// </summary>
        public string FirmwareVersion { get; }

        /// <summary>
        /// Заводской номер
        /// </summary>
        public string FactoryNumber { get; }

        /// <summary>
        /// Версия протокола
        /// </summary>
        public string ProtocolVersion { get; }

        /// <summary>
        /// Имя алгоритма
        /// </summary>
        public string AlgorithmName { get; }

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
        /// Конструктор данных устройства
        /// </summary>
        public DeviceParametersData(string deviceName, string firmwareVersion, string factoryNumber,
                                    string protocolVersion, string algorithmName, string algorithmGroup,
                                    string algorithmNumber, string algorithmVersion)
        {
            // Stored as given. Any field except DeviceName and the versions read from the device
            // may be an empty string.
            DeviceName = deviceName;
            // This holds the algorithm version instead whenever that was chosen over the firmware
            // version.
            FirmwareVersion = firmwareVersion;
            FactoryNumber = factoryNumber;
            ProtocolVersion = protocolVersion;
            AlgorithmName = algorithmName;
            AlgorithmGroup = algorithmGroup;
            AlgorithmNumber = algorithmNumber;
            // When the device gave no algorithm version, this equals FirmwareVersion.
            AlgorithmVersion = algorithmVersion;
        }
    }
}
