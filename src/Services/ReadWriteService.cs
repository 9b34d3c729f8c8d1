using CommonMxCommunication.Communications;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Services;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис чтения/записи параметров устройства.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract(IsReference = true)]
    public class ReadWriteService : IReadWriteService, IDeviceService, ICommunicationRequiredService
    {
        #region Поля и свойства.

        /// <summary>
        /// Объект коммуникации с устройством.
        /// </summary>
        [DataMember]
        private MxDeviceCommunication _mxDeviceCommunication;

        /// <inheritdoc />
        public MxDeviceCommunication Communication
        {
            get => _mxDeviceCommunication;
            set => _mxDeviceCommunication = value;
        }
        #endregion

        #region Конструктор.

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="mxDeviceCommunication">Объект коммуникации с устройством.</param>
        public ReadWriteService(MxDeviceCommunication mxDeviceCommunication)
        {
            // Holds only the communication object; reading and writing are not done in this class.
            _mxDeviceCommunication = mxDeviceCommunication;
        }
        #endregion

        /// <summary>
        /// The name is the class name and serves as the service identifier.
        /// </summary>
        public string Name => nameof(ReadWriteService);
    }
}
