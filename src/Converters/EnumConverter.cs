/*
 * Maps an unsigned device field onto a list of named choices, taking the allowed range from the
 * node's enum size and its optional MinValue and MaxValue modificators. Labels come from the
 * supplied string table when a StringsStart modificator gives an offset that fits the table;
 * otherwise each choice is labelled with its own number. Convert rebuilds the choice list on every
 * read, while Update reuses the list held by the previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ValueTypes = Configurer.CommonObjects.ValueTypes;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.ExtensionMethods;
using CommonMxCommunication.Interfaces;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class EnumConverter : IModbusValueConverter
    {
        [DataMember]
        private readonly long _minimumValue;
        [DataMember]
        private readonly long _maximumValue;
        [DataMember]
        private readonly int _dataLength;

        /// <summary>
        /// One label per value from _minimumValue to _maximumValue, index 0 being the minimum; it
        /// is not a DataMember, so DataContract serialization leaves it out and labels then fall
        /// back to numbers.
        /// </summary>
        private readonly List<string> _strings;

        public EnumConverter(Node node, IList<string> strings)
        {
            long enumSize = node.Property.EnumSize();

            _dataLength = node.Property.EnumLength();
            _minimumValue = 0;
            _maximumValue = enumSize - 1;

			var maxValueModificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.MaxValue);
			var minValueModificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.MinValue);

			if (maxValueModificator.Value != null)
			{
				var maxValueConverter = new UnsignedModbusConverter(_dataLength);
				// The stored maximum is raised to at least 1 and capped at enumSize - 1; e.g. with
				// enumSize 8, a stored 3 gives 3, a stored 0 gives 1 and a stored 20 gives 7.
				_maximumValue = Math.Min(_maximumValue, Math.Max(System.Convert.ToInt32(maxValueConverter.Convert(maxValueModificator.Value)), 1));
			}
			if (minValueModificator.Value != null)
			{
				var minValueConverter = new UnsignedModbusConverter(_dataLength);
				// The minimum is taken as stored, with no clamp against the maximum.
				_minimumValue = System.Convert.ToUInt32(minValueConverter.Convert(minValueModificator.Value));
			}

			var stringsModificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.StringsStart);

			// Labels are taken only when the table has an entry at index _maximumValue + offset,
			// the last index the loop below reads.
			if (stringsModificator.Value != null && strings.Count > _maximumValue + BitConverter.ToUInt16(stringsModificator.Value, 0))
            {
                _strings = new List<string>();
                var stringOffset = BitConverter.ToUInt16(stringsModificator.Value, 0);

                for (long i = _minimumValue; i <= _maximumValue; i++)
                {
                    // Copies strings[offset + min] through strings[offset + max]; e.g. offset 10
                    // and range 0..3 take entries 10 to 13.
                    _strings.Add(strings[(int) (i + stringOffset)]);
                }
            }
        }

        public object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            var supportedEnumValues = new List<ValueTypes.Enum>();

            // Math.Max makes at least one choice exist even when the range is empty.
            for (var i = 0; i < Math.Max(_maximumValue - _minimumValue + 1, 1); i++)
            {
                supportedEnumValues.Add(new ValueTypes.Enum(_strings != null ? _strings[i] : (i + _minimumValue).ToString(), (int) (i + _minimumValue)));
            }

            // Decodes all of rawValue, whatever its length, as a little-endian unsigned number.
            var value = System.Convert.ToInt32(new UnsignedModbusConverter(rawValue.Length).Convert(rawValue));

            if (value > supportedEnumValues.Last().Value || value < supportedEnumValues.FirstOrDefault().Value)
            {
                // Out-of-range reads fall back to the minimum, the first choice.
                value = (int) _minimumValue;
            }
            
            // Subtracting the minimum turns the value into a list index; e.g. range 2..5 and a
            // read of 4 select index 2.
            return new ValueTypes.EnumValue(supportedEnumValues, supportedEnumValues[(int) (value - _minimumValue)]);
        }

        public byte[] ConvertBack(object value)
        {
            var enumValue = (ValueTypes.EnumValue) value;
            // Writes the selected number in _dataLength bytes, using one byte when the length is
            // zero.
            return new UnsignedModbusConverter(_dataLength == 0 ? 1 : _dataLength).ConvertBack((ulong) enumValue.SelectedValue.Value);
        }

        public object Update(byte[] rawValue, object oldValue)
        {
            try
            {
                var oldEnumValue = (ValueTypes.EnumValue) oldValue;
                var unsignedConverter = new UnsignedModbusConverter(rawValue.Length);
                // First throws InvalidOperationException when the new number is not among the
                // previous choices, and the catch below handles that case.
                var newSelectedValue = oldEnumValue.ElementPossibleValues.First(en => en.Value == System.Convert.ToInt32(unsignedConverter.Convert(rawValue)));
                return new ValueTypes.EnumValue(oldEnumValue.ElementPossibleValues, newSelectedValue);
            }
            catch (InvalidOperationException)
            {
                var oldEnumValue = (ValueTypes.EnumValue)oldValue;
                var value = System.Convert.ToInt32(new UnsignedModbusConverter(rawValue.Length).Convert(rawValue));
                // An unknown number becomes a choice labelled with the number itself, outside the
                // old list, instead of falling back to the minimum as Convert does.
                var item = new ValueTypes.Enum(value.ToString(), value);
                return new ValueTypes.EnumValue(oldEnumValue.ElementPossibleValues, item);
            }
        }
        /// <summary>
        /// Reports the number of choices; e.g. range 0..3 gives 4.
        /// </summary>
        public string ValueType => $"{Resources.ConfigurationProtocol_EnumValueType} {_maximumValue - _minimumValue + 1}";
    }
}
