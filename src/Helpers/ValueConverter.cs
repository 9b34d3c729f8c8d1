/*
 * Converts raw protocol byte arrays to typed values and back, choosing the decoding by a
 * ValueTypes member. Date and Time values are built on unsigned seconds, with Date counted from
 * ProtocolDefaultValues.BaseProtocolDate. Enum and fixed-point values read their limits, labels
 * and exponent from the node's modificators. Reading puts the least significant byte first, while
 * ConvertBack reverses BitConverter output, which puts the most significant byte first on
 * little-endian hosts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Configurer.CommonObjects.ValueTypes;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.ExtensionMethods;
using Enum = Configurer.CommonObjects.ValueTypes.Enum;

namespace CommonMxCommunication.Helpers {
    [Obsolete]
    public static class ValueConverter {
        /// <summary>
        /// FixPointFloat and Enum dereference node, so it must be non-null for them;
        /// stringResources matters only for Enum.
        /// </summary>
        public static object Convert(byte[] value, ValueTypes type, Node node = null, IList<string> stringResources = null) {

            switch (type) {
                case ValueTypes.Float:
                    return ConvertFloat(value);
                case ValueTypes.Signed:
                    return ConvertSigned(value);
                case ValueTypes.Unsigned:
                    return ConvertUnsigned(value);
                case ValueTypes.DateTime:
                case ValueTypes.Date:
                    return ConvertDate(value);
                case ValueTypes.Time:
                    return ConvertTime(value);
                case ValueTypes.String:
                    return ConvertString(value);
                case ValueTypes.Stream:
                    // Stream bytes come back as hyphen-separated hex text, for example {0x01,
                    // 0xAB} gives "01-AB".
                    return BitConverter.ToString(value);
                case ValueTypes.FixPointFloat:
                    return ConstructFixPoint(value, node.Modificators);
                case ValueTypes.Enum:
                    return ConstructEnum(value, node, stringResources);
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// The raw value is an unsigned count of seconds, so {0x10, 0x0E} gives 3600 seconds, one
        /// hour.
        /// </summary>
        private static TimeSpan ConvertTime(byte[] value) => TimeSpan.FromSeconds(ConvertUnsigned(value));

        private static DateTime ConvertDate(byte[] value) {
            var secondsSince = ConvertUnsigned(value);

            return ProtocolDefaultValues.BaseProtocolDate.AddSeconds(secondsSince);
        }

        /// <summary>
        /// The code page comes from the current UI culture's two-letter language through
        /// SupportedLanguages, and any language missing from that table falls back to code page
        /// 1251.
        /// </summary>
        private static string ConvertString(byte[] value) {
            int codePage;
            try {
                codePage = SupportedLanguages.LanguageToModificator[CultureInfo.CurrentUICulture.TwoLetterISOLanguageName].TableCode;
            } catch(KeyNotFoundException) {
                codePage = 1251;
            }
            
            // Every NUL character is removed, not only trailing padding.
            return Encoding.GetEncoding(codePage).GetString(value).Replace("\0", "");
        }

        /// <summary>
        /// Lists the possible values from min to max, labelled either from string resources or with
        /// their numbers, then selects the raw value's entry.
        /// </summary>
        private static EnumValue ConstructEnum(byte[] value, Node node, IList<string> stringResources) {
            Func<NodeModificator, bool> modNoMaxFilter = mod => mod.Header == (byte)ModificatorHeader.MaxValue;
            Func<NodeModificator, bool> modNoMinFilter = mod => mod.Header == (byte)ModificatorHeader.MinValue;
            Func<NodeModificator, bool> modStringsFilter = mod => mod.Header == (byte)ModificatorHeader.StringsStart;

            // A null raw value is read as a single zero byte, that is raw 0.
            if (value == null)
                value = new byte[1];

            var enumSize = node.Property.EnumSize();
            var possibleValues = new List<Enum>();
            var enumNoMin = 0;
            // By default the range is 0 to EnumSize()-1. A MaxValue modificator can only lower the
            // top, while a MinValue modificator replaces the bottom outright.
            var enumNoMax = enumSize - 1;

            var enumNoMaxMod = node.Modificators.FirstOrDefault(modNoMaxFilter);
            var enumNoMinMod = node.Modificators.FirstOrDefault(modNoMinFilter);

            if (enumNoMaxMod.Value != null) {
                enumNoMax = Math.Min(enumNoMax, System.Convert.ToUInt32(Convert(enumNoMaxMod.Value, ValueTypes.Unsigned)));
            }

            if (enumNoMinMod.Value != null) {
                enumNoMin = System.Convert.ToInt32(Convert(enumNoMinMod.Value, ValueTypes.Unsigned));
            }

            var enumStringStart = node.Modificators.FirstOrDefault(modStringsFilter);
            // Labels come from resources only if index start+max exists. For example, with start
            // 10 and max 3 at least 14 strings are needed, and entry i gets stringResources[10+i].
            // Otherwise entries are labelled with their own number.
            if(enumStringStart.Value != null && stringResources.Count > enumNoMax + BitConverter.ToUInt16(enumStringStart.Value, 0)) {
                var start = BitConverter.ToUInt16(enumStringStart.Value, 0);

                for (var i = enumNoMin; i <= enumNoMax; i++) {
                    possibleValues.Add(new Enum(stringResources[i + start], i));
                }
            } else {
                for (var i = enumNoMin; i <= enumNoMax; i++) {
                    possibleValues.Add(new Enum(i.ToString(), i));
                }
            }

            // The list index is the raw value minus min. With min 1 and max 4, raw 3 gives index
            // 2, which is value 3. Raw 7 gives index 6, outside the four entries, so the first
            // entry is selected. If min is above max, the list is empty and the index-0 lookup
            // throws.
            var valueNo = (int)ConvertUnsigned(value) - enumNoMin;

            if (valueNo < possibleValues.Count && valueNo >= 0) {
                valueNo = (int)ConvertUnsigned(value) - enumNoMin;
            } else {
                valueNo = 0;
            }

            return new EnumValue(possibleValues, possibleValues[valueNo]);
        }

        /// <summary>
        /// Assembles the bytes with the first one least significant, so {0x34, 0x12} gives 0x1234
        /// and an empty array gives 0. Past eight bytes the shift count wraps modulo 64, so a ninth
        /// byte is ORed into the lowest byte.
        /// </summary>
        private static ulong ConvertUnsigned(byte[] value) {
            var shift = 0;
            ulong result = 0;
            foreach (var octet in value) {
                ulong widenedOctet = octet;
                result = result | widenedOctet << shift;
                shift += 8;
            }

            return result;
        }

        /// <summary>
        /// The top bit of the last, most significant byte is the sign. The value is sign-extended
        /// to eight bytes, so {0xFE} becomes -2. Input must be 1 to 8 bytes: an empty array fails
        /// in Last() and a longer one overruns fixedValue.
        /// </summary>
        private static long ConvertSigned(byte[] value) {
            var negative = (value.Last() & 0x80) == 0x80;

            var fixedValue = new byte[8];
            if (negative) {
                for (var i = 7; i >= value.Length; i--) {
                    fixedValue[i] = 0xFF;
                }
            }

            for (var i = 0; i < value.Length; ++i) {
                fixedValue[i] = value[i];   
            }

            return BitConverter.ToInt64(fixedValue, 0);
        }

        /// <summary>
        /// Two- and three-byte values are the high-order bytes of a float, with the missing low
        /// bytes zero. On a little-endian host {0x80, 0x3F} becomes 00 00 80 3F, which is 1.0f.
        /// Four bytes give a float, eight give a double, and other lengths throw.
        /// </summary>
        private static object ConvertFloat(byte[] value) {
            switch (value.Length) {
                case  2:
                    return BitConverter.ToSingle(new byte[]{0, 0, value[0], value[1]}, 0);
                case  3:
                    return BitConverter.ToSingle(new byte[]{0, value[0], value[1], value[2]}, 0);
                case  4:
                    return BitConverter.ToSingle(value, 0);
                case  8:
                    return BitConverter.ToDouble(value, 0);
                default:
                    throw new ArgumentOutOfRangeException(ValueTypes.Float.ToString());
            }
        }

		/// <summary>
		/// The mantissa is the signed raw value. The decimal exponent is the signed PointPosition
		/// modificator value, or 0 when there is none.
		/// </summary>
		private static FixPoint ConstructFixPoint(byte[] value, IEnumerable<NodeModificator> modificators) {
            Func<NodeModificator, bool> expFilter = mod => mod.Header == (byte)ModificatorHeader.PointPosition;

            var expModificator = modificators.FirstOrDefault(expFilter);

            var decExp = expModificator.Value != null ? (int)ConvertSigned(expModificator.Value) : 0;
            return new FixPoint(ConvertSigned(value), decExp);
        }
        
        /// <summary>
        /// Changes and returns the same EnumValue instance, matching by the entry's Value rather
        /// than its list position. First throws if no entry has that value.
        /// </summary>
        private static object UpdateEnum(byte[] newValue, object oldValue) {
             var oldEnumValue = (EnumValue)oldValue;
            
            oldEnumValue.SelectedValue =
                oldEnumValue.ElementPossibleValues.First(en => en.Value == (int)ConvertUnsigned(newValue));
            
            return oldEnumValue;
        }
        
        /// <summary>
        /// Keeps the existing exponent and replaces only the mantissa.
        /// </summary>
        private static object UpdateFixPoint(byte[] newValue, object oldValue) {
            var oldFixPointValue = (FixPoint)oldValue;
            
            oldFixPointValue.Value = ConvertSigned(newValue);
            
            return oldFixPointValue;
        }
		
        /// <summary>
        /// For the integer-based types, Skip(8-byteLength) keeps the low byteLength bytes with the
        /// most significant first. For example, Unsigned 0x1234 with byteLength 2 gives {0x12,
        /// 0x34}, and any higher bytes are dropped without error.
        /// </summary>
        public static byte[] ConvertBack(object value, ValueTypes type, int byteLength) {
            switch (type) {
                case ValueTypes.Float:

                    // Lengths up to 4 take the high-order bytes (sign and exponent first) of a
                    // float. Larger lengths always emit a full 8-byte double whatever byteLength says.
                    if (byteLength < 5) {
                        return BitConverter.GetBytes((float)value)
                            .Reverse()
                            .Take(byteLength)
                            .ToArray();
                    }
                    
                    return BitConverter.GetBytes((double)value)
                        .Reverse()
                        .ToArray();
                    
                case ValueTypes.Signed:
                    // The unbox cast needs a boxed long; a boxed int or other type throws
                    // InvalidCastException. Unsigned likewise needs a boxed ulong.
                    return BitConverter.GetBytes((long)value)
                        .Reverse()
                        .Skip(8-byteLength)
                        .ToArray();
                
                case ValueTypes.FixPointFloat:
                    // Only the mantissa is written; the exponent is not encoded.
                    return BitConverter.GetBytes(((FixPoint)value).Value)
                        .Reverse()
                        .Skip(8-byteLength)
                        .ToArray();
                
                case ValueTypes.Unsigned:
                    return BitConverter.GetBytes((ulong)value)
                        .Reverse()
                        .Skip(8-byteLength)
                        .ToArray();

                case ValueTypes.DateTime:
                case ValueTypes.Date:
                    return ConvertBackDate(value, byteLength);

                case ValueTypes.Time:
                    return ConvertBackTime(value, byteLength);

                case ValueTypes.Enum:
                    return ConvertBackEnum(value, byteLength);

                case ValueTypes.String:
                    return ConvertBackString(value);

                case ValueTypes.Stream:
                    throw new NotSupportedException();

                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// The code page is chosen the same way as in ConvertString. The bytes are neither padded
        /// nor cut to a field length.
        /// </summary>
        private static byte[] ConvertBackString(object value) {
            int codePage;
            try {
                codePage = SupportedLanguages.LanguageToModificator[CultureInfo.CurrentUICulture.TwoLetterISOLanguageName].TableCode;
            } catch(KeyNotFoundException) {
                codePage = 1251;
            }
            
            return Encoding.GetEncoding(codePage).GetBytes((string)value);
        }

        /// <summary>
        /// Always emits two bytes from the selected entry's Value whatever byteLength is, and
        /// values outside the ushort range wrap.
        /// </summary>
        private static byte[] ConvertBackEnum(object value, int byteLength) => BitConverter.GetBytes((ushort)((EnumValue)value).SelectedValue.Value).Reverse().ToArray();

        /// <summary>
        /// TotalSeconds is truncated to whole seconds before encoding.
        /// </summary>
        private static byte[] ConvertBackTime(object value, int byteLength) => BitConverter.GetBytes((ulong)((TimeSpan)value).TotalSeconds).Reverse().Skip(8 - byteLength).ToArray();

        private static byte[] ConvertBackDate(object value, int byteLength) => BitConverter.GetBytes((ulong)((DateTime)value).Subtract(ProtocolDefaultValues.BaseProtocolDate).TotalSeconds).Reverse().Skip(8 - byteLength).ToArray();

        /// <summary>
        /// The limits are computed in double. For example, byteCount 2 gives 32767, -32768 and
        /// 65535.
        /// </summary>
        public static long GetSignedMaxValue(int byteCount) => (long)(Math.Pow(2, byteCount * 8 - 1) - 1);
        public static long GetSignedMinValue(int byteCount) => (long)-Math.Pow(2, byteCount * 8 - 1);
        public static ulong GetUnsignedMaxValue(int byteCount) => (ulong)(Math.Pow(2, byteCount * 8) - 1);
    }
}
