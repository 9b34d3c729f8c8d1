using System.Runtime.Serialization;
using Configurer.CommonObjects.Services.FirmwareServices;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Файл прошивки 
    /// </summary>
    [DataContract(Namespace = "CommonMxCommunication.Services")]
    public class FirmwareContentFile : IFirmwareContent
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="filePath">Путь к файлу</param>
        /// <param name="isChecked">Состояние</param>
        public FirmwareContentFile(string title, string filePath, bool isChecked)
        {
            Title = title;
            FilePath = filePath;

            IsChecked = isChecked;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public FirmwareContentFile()
        {
        }

        /// <summary>
        /// Имя файла
        /// </summary>
        [DataMember]
        public string Title { get; private set; }

        /// <summary>
        /// Путь к файлу
        /// </summary>
        [DataMember]
        public string FilePath { get; private set; }

        /// <summary>
        /// Доступность файла
        /// </summary>
        [DataMember]
        public bool IsChecked { get; private set; }
    }
}
