using Configurer.CommonObjects.Interfaces;

namespace CommonMxCommunication.Interfaces
{
    /// <summary>
    /// Преобразует значения параметра 
    /// </summary>
    public interface IModbusValueConverter
    {
        /// <summary>
        /// Декодировать значение, полученное от устройства
        /// </summary>
        /// <param name="rawValue">Необработанное значение</param>
        /// <param name="isPredefinedValue">Является ли данное значение предопределенным задействованным в КОК</param>
        object Convert(byte[] rawValue, bool isPredefinedValue = false);

        /// <summary>
        /// Обратное преобразование
        /// </summary>
        /// <param name="value">Обрабатываемое значение</param>
        byte[] ConvertBack(object value);

        /// <summary>
        /// Обновить значение допустимыми значениями и прочими свойствами
        /// </summary>
        /// <param name="rawValue">Необработанное значение</param>
        /// <param name="oldValue">Старое значение</param>
        /// <returns>Отображемое значение</returns>
        object Update(byte[] rawValue, object oldValue);

        /// <summary>
        /// Вид приводимых данных
        /// </summary>
        string ValueType { get; }
    }
}
