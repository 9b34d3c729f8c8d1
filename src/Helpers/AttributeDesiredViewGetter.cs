using Configurer.CommonObjects.ConfigurationClasses;
using CommonMxCommunication.DeviceStructs;
using System.Linq;

namespace CommonMxCommunication.Helpers
{
    /// <summary>
    /// Класс, определяющий желаемый тип отображения для параметра, указанный в атрибутах
    /// </summary>
    public static class AttributeDesiredViewGetter
    {
        /// <summary>
        /// Возвращает тип желаемого отображения для параметра (как обычного или доступного)
        /// </summary>
        /// <param name="node">Параметр</param>
        /// <param name="converter">Конвертер значений</param>
        /// <returns>Тип отображения (доступный, обычный)</returns>
        public static ElementDesiredView GetDesiredView(Node node, Interfaces.IModbusValueConverter converter)
        {
            // Null when the node has no Display modificator; reading Value below then throws, and
            // the catch returns Classic.
            var displayModificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Display);

            try
            {
                // Only a converted value whose text is exactly "1" selects the available
                // representation; any conversion failure also falls back to Classic.
                if (converter.Convert(displayModificator.Value, false).ToString() == "1")
                {
                    return ElementDesiredView.AvailableRepresentation;
                }
                return ElementDesiredView.Classic;
            }
            catch (System.Exception)
            {
                return ElementDesiredView.Classic;
            }
        }
    }
}
