/*
 * Builds a Parameter from a device node description by reading the node's modificators, tagged
 * byte entries that may carry a default, minimum and maximum value, a display variant, a suffix
 * string index and Modbus init data. GetParameter first derives the communication descriptor from
 * the init-data entry, then branches on value type. Enums take their default and range from the
 * enum conversion. Other types get min and max attributes whose values also bound the range
 * validator. Absent min or max entries fall back to limits derived from value size and element
 * type. For non-string types the suffix, min and max attributes are appended to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Converters;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Interfaces;
using CommonMxCommunication.Validators;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DataValidators;
using Configurer.CommonObjects.Interfaces;
using Configurer.CommonObjects.ValueTypes;
using Jalmenex.Configurer.Localization.Properties;
using Jalmenex.Common.Tools.Logging;
using ValueConverter = CommonMxCommunication.Helpers.ValueConverter;
using Attribute = Configurer.CommonObjects.ConfigurationClasses.Attribute;

namespace CommonMxCommunication.Factories
{
    public static class ParameterFactory
    {
        /// <summary>
        /// Both branches strip trailing NUL characters from the name. The attributes list is not
        /// copied, so the non-enum, non-string path adds entries to the caller's own instance.
        /// </summary>
        public static Parameter GetParameter(string parameterName, string noName, IEnumerable<int> locales,
            ElementType elementType, Node node, List<Attribute> attributes,
            AccessRights accessRights, IModbusValueConverter converter, bool isOperative, ParameterCatalogue parent, 
            IEnumerable<IOption> parentOptions, IList<string> stringResources)
        {
            // The size is used twice: as the value length for communication and, for strings, as
            // the maximum length given to StringValidator.
            var valueSize = (int) node.Property.ValueSize;
            IParametersCommunication parametersCommunication = GetParametersCommunication(node.UID,
                node.Modificators, valueSize, node.Property.ValueType, converter);

            // A new list is built from parentOptions, so the sequence passed in is never added to
            // through this list.
            List<IOption> options = new List<IOption>(parentOptions);

            if (node.Property.ValueType == ValueTypes.Enum)
            {
                // NodeModificator is a struct, so FirstOrDefault yields a default instance with a null
                // Value when the header is absent, rather than null.
                var enumModificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.DefaualtValue);

                // The converter result is cast straight to EnumValue, so a different returned type
                // throws InvalidCastException here.
                var enumValue = (EnumValue)ValueConverter.Convert(enumModificator.Value, node.Property.ValueType, node, stringResources);

                // The enum validator spans the first to the last possible value. With an empty
                // list, FirstOrDefault gives its default but Last throws
                // InvalidOperationException.
                var validator = SelectValidator(elementType, valueSize,
                    enumValue.ElementPossibleValues.FirstOrDefault(),
                    enumValue.ElementPossibleValues.Last());

                // Enum parameters get the Default view, an empty suffix and no suffix, min or max
                // attributes.
                return new Parameter(parameterName.TrimEnd('\0'), noName, locales, accessRights, elementType, attributes, options, parametersCommunication, enumValue, parent, validator, ElementDesiredView.Default, "", isOperative);
            }

                // In the non-enum path all three values are computed even for strings, where
                // DefaultMinValue and DefaultMaxValue give null unless modificators supply values.
                var defaultValue = GetDefaultValue(node, converter);
                var minValue = GetMinValue(node, converter, elementType);
                var maxValue = GetMaxValue(node, converter, elementType);

                // SelectValidator unboxes these attribute values with exact casts, so each must be
                // boxed as precisely the expected type. For example, a boxed uint for an Unsigned
                // element throws, while the (ulong) 0 from DefaultMinValue passes.
                var rangeValidator = SelectValidator(elementType, valueSize, minValue.Value, maxValue.Value);

                if (elementType != ElementType.String)
                {

                    var suffixAttribute = CreateSuffixAttribute(node.Modificators, stringResources);

                    // The suffix goes in first, then min and max, after whatever entries the
                    // caller already put in the list.
                    if (suffixAttribute != null) attributes.Add(suffixAttribute);
                    attributes.Add(minValue);
                    attributes.Add(maxValue);
                }

                return new Parameter(parameterName.TrimEnd('\0'), noName, locales, accessRights, elementType, attributes,
                    options, parametersCommunication, defaultValue, parent, rangeValidator,
                    GetDesiredView(node.Modificators, node.Property), GetSuffix(node.Modificators, stringResources), isOperative);
            
        }

        /// <summary>
        /// Unboxing casts require min and max to be boxed as the exact type of each case. Boolean
        /// and Ip get a null validator. String ignores the bounds and limits length to valueSize.
        /// Enum casts both bounds to the Enum value type. Any unlisted type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static IValidator SelectValidator(ElementType valueType, int valueSize, object minValue, object maxValue)
        {
            switch (valueType)
            {
                case ElementType.Float:
                    return new NumericValidator<float>((float)minValue, (float)maxValue);
                case ElementType.Decimal:
                    return new NumericValidator<FixPoint>((FixPoint)minValue, (FixPoint)maxValue);
                case ElementType.Unsigned:
                    return new NumericValidator<ulong>((ulong)minValue, (ulong)maxValue);
                case ElementType.Signed:
                    return new NumericValidator<long>((long)minValue, (long)maxValue);
                case ElementType.SetPointTimeStamp:
                case ElementType.Timestamp:
                    return new NumericValidator<DateTime>((DateTime)minValue, (DateTime)maxValue);
                case ElementType.Time:
                    return new NumericValidator<TimeSpan>((TimeSpan)minValue, (TimeSpan)maxValue);
                case ElementType.String:
                    return new StringValidator(valueSize);
                case ElementType.Enum:
                    return new EnumValidator((Configurer.CommonObjects.ValueTypes.Enum)minValue, (Configurer.CommonObjects.ValueTypes.Enum)maxValue);
                case ElementType.Boolean:
                case ElementType.Ip:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException("valueType", valueType, null);
            }
        }

        /// <summary>
        /// String values always map to Data. Otherwise the first byte of the Display modificator
        /// picks the view: its Default variant yields Numeric, whereas an absent modificator yields
        /// Default. Ip and Time need an unsigned value, and Timestamp also needs the UintSize value
        /// size. Any mismatch or unknown variant gives Default.
        /// </summary>
        private static ElementDesiredView GetDesiredView(IEnumerable<NodeModificator> modificators, NodeProperty property)
        {
            if (property.ValueType == ValueTypes.String)
            {
                return ElementDesiredView.Data;
            }
            var display = modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Display).Value;
            if (display == null)
            {
                return ElementDesiredView.Default;
            }
            switch (display[0])
            {
                case (byte)DisplayVariantsHeader.Default:
                    return ElementDesiredView.Numeric;
                case (byte)DisplayVariantsHeader.Ip:
                    if (property.ValueType == ValueTypes.Unsigned)
                    {
                        return ElementDesiredView.Ip;
                    }
                    return ElementDesiredView.Default;
                case (byte)DisplayVariantsHeader.Time:
                    if (property.ValueType == ValueTypes.Unsigned)
                    {
                        return ElementDesiredView.Time;
                    }
                    return ElementDesiredView.Default;
                case (byte)DisplayVariantsHeader.TimeStamp:
                    if (property.ValueType == ValueTypes.Unsigned &&
                        property.ValueSize == ProtocolDefaultValues.UintSize)
                    {
                        return ElementDesiredView.Timestamp;
                    }
                    return ElementDesiredView.Default;
                default:
                    return ElementDesiredView.Default;
            }
        }

        /// <summary>
        /// Returns null when the suffix is empty or whitespace, so callers add an attribute only
        /// for real unit text. Otherwise it builds a read-only string attribute labelled with the
        /// UnitOfMesurement resource.
        /// </summary>
        private static Attribute CreateSuffixAttribute(IEnumerable<NodeModificator> modificators, IList<string> stringResources)
        {
            var value = GetSuffix(modificators, stringResources);
            if (!string.IsNullOrWhiteSpace(value))
            {
                return new Attribute(Resources.UnitOfMesurement, value, AccessRights.Read, ElementType.String,
                    ElementDesiredView.Default);
            }

            return null;
        }

        /// <summary>
        /// The Suffix modificator's first two bytes are read by BitConverter, in the machine's byte
        /// order, as an index into stringResources.
        /// </summary>
        private static string GetSuffix(IEnumerable<NodeModificator> modificators, IList<string> stringResources)
        {
            try
            {
                var suffixIndex = modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Suffix).Value;
                if (suffixIndex == null)
                {
                    return string.Empty;
                }

                // Indexes above Count return empty here. An index equal to Count is left to the
                // indexer and the catch below.
                if (BitConverter.ToUInt16(suffixIndex, 0) > stringResources.Count)
                {
                    return string.Empty;
                }

                return stringResources[BitConverter.ToUInt16(suffixIndex, 0)];
            }
            catch (Exception)
            {
                // Any failure, including a Value shorter than two bytes for BitConverter, gives no
                // suffix rather than an error.
                return string.Empty;
            }
        }

        /// <summary>
        /// The default-value bytes go through the node's converter. Any failure is logged with the
        /// node UID and replaced by the same per-type protocol default used when no DefaualtValue
        /// modificator exists.
        /// </summary>
        private static object GetDefaultValue(Node node, IModbusValueConverter converter)
        {
            try
            {
                NodeModificator modificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.DefaualtValue);
                if (modificator.Value != null)
                {
                    return converter.Convert(modificator.Value, true);
                }
                return ProtocolDefaultValues.GetDefaultValue(node.Property.ValueType, converter);
            }
            catch (Exception)
            {
                JalmenexLogging.LogErrorMessage(typeof(ParameterFactory), nameof(GetDefaultValue), string.Empty, string.Format(Resources.ConfigurationProtocol_DefaultValueAttributeCreationErrorTxt, node.UID), "");
                return ProtocolDefaultValues.GetDefaultValue(node.Property.ValueType, converter);
            }
        }

        /// <summary>
        /// The desired view is looked up only if a Display modificator exists, and without a
        /// MaxValue modificator the limit comes from DefaultMaxValue. Converter errors are not
        /// caught here. Only Attribute creation is wrapped, and its failure is logged with the node
        /// UID and rethrown to GetParameter's caller.
        /// </summary>
        private static Attribute GetMaxValue(Node node, IModbusValueConverter converter, ElementType elementType)
        {
            ElementDesiredView elementDesiredView = ElementDesiredView.Default;

            if (node.Modificators.Any(mod => mod.Header == (byte)ModificatorHeader.Display))
            {
                elementDesiredView = AttributeDesiredViewGetter.GetDesiredView(node, converter);
            }

            NodeModificator maxValueModificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.MaxValue);
            object maxValue = maxValueModificator.Value != null ? converter.Convert(maxValueModificator.Value, true) : DefaultMaxValue(node.Property.ValueSize, elementType);
            try
            {
                return new Attribute(ModificatorsValues.GetModificatorHumanReadableName((int)ModificatorHeader.MaxValue), maxValue, AccessRights.Read, elementType, elementDesiredView);
            }
            catch (Exception)
            {
                JalmenexLogging.LogErrorMessage(typeof(ParameterFactory), nameof(GetMaxValue), string.Empty, string.Format(Resources.ConfigurationProtocol_MaxValueAttributeCreationErrorTxt, node.UID), "");
                throw;
            }
        }

        private static object DefaultMaxValue(int dataSize, ElementType elementType)
        {
            switch (elementType)
            {
                case ElementType.Signed:
                    return ValueConverter.GetSignedMaxValue(dataSize);
                case ElementType.Decimal:
                    return new FixPoint(ValueConverter.GetSignedMaxValue(dataSize), 0);
                case ElementType.Unsigned:
                case ElementType.Boolean:
                    return ValueConverter.GetUnsignedMaxValue(dataSize);
                case ElementType.Float:
                    return float.MaxValue;
                case ElementType.Timestamp:
                case ElementType.SetPointTimeStamp:
                    return ProtocolDefaultValues.BaseProtocolDate.AddSeconds(ValueConverter.GetUnsignedMaxValue(dataSize));
                case ElementType.Time:
                    return TimeSpan.FromSeconds(ValueConverter.GetUnsignedMaxValue(dataSize));
                case ElementType.Ip:
                    return System.Net.IPAddress.Parse("255.255.255.254");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Mirrors GetMaxValue, using the MinValue modificator and DefaultMinValue, with the same
        /// view lookup and the same log-and-rethrow around Attribute creation only.
        /// </summary>
        private static Attribute GetMinValue(Node node, IModbusValueConverter converter, ElementType elementType)
        {
            ElementDesiredView elementDesiredView = ElementDesiredView.Default;

            if (node.Modificators.Any(mod => mod.Header == (byte)ModificatorHeader.Display))
            {
                elementDesiredView = AttributeDesiredViewGetter.GetDesiredView(node, converter);
            }

            NodeModificator minValueModificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.MinValue);
            object minValue = minValueModificator.Value != null ? converter.Convert(minValueModificator.Value, true) : DefaultMinValue(node.Property.ValueSize, elementType);
            try
            {
                return new Attribute(ModificatorsValues.GetModificatorHumanReadableName((int)ModificatorHeader.MinValue), minValue, AccessRights.Read, elementType, elementDesiredView);
            }
            catch (Exception)
            {
                JalmenexLogging.LogErrorMessage(typeof(ParameterFactory), nameof(GetMinValue), string.Empty, string.Format(Resources.ConfigurationProtocol_MinValueAttributeCreationErrorTxt, node.UID), "");
                throw;
            }
        }

        private static object DefaultMinValue(int dataSize, ElementType elementType)
        {
            switch (elementType)
            {
                case ElementType.Signed:
                    return ValueConverter.GetSignedMinValue(dataSize);
                case ElementType.Decimal:
                    return new FixPoint(ValueConverter.GetSignedMinValue(dataSize), 0);
                case ElementType.Unsigned:
                case ElementType.Boolean:
                    // The cast is needed because a plain 0 would box as int, and SelectValidator's
                    // (ulong) unboxing would then throw for Unsigned elements.
                    return (ulong) 0;
                case ElementType.Float:
                    return float.MinValue;
                case ElementType.Time:
                    return TimeSpan.Zero;
                case ElementType.Timestamp:
                case ElementType.SetPointTimeStamp:
                    return ProtocolDefaultValues.BaseProtocolDate;
                case ElementType.Ip:
                    return System.Net.IPAddress.Parse("0.0.0.0");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Without an InitData modificator, the communication gets a null register and no
        /// converter. Otherwise the modificator bytes are decoded as an unsigned number sized by
        /// the modificator's own Size, not by valueLength.
        /// </summary>
        private static IParametersCommunication GetParametersCommunication(int index, IEnumerable<NodeModificator> modificators, int valueLength,
            ValueTypes type, IModbusValueConverter converter)
        {
            NodeModificator modificator = modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.InitData);
            if (modificator.Value == null)
            {
                return new ParameterCommunication(index, null, valueLength, type, null);
            }
            // Convert.ToUInt16 throws OverflowException if the decoded value exceeds 65535, so the
            // register must fit in 16 bits.
            UInt16 modbusRegistry = Convert.ToUInt16(new UnsignedModbusConverter(modificator.Size).Convert(modificator.Value, false));
            return new ParameterCommunication(index, modbusRegistry, valueLength, type, converter);
        }
    }
}
