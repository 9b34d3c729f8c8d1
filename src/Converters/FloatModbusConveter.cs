/*
 * Converts floating-point fields of 2, 3, 4 or 8 bytes. Short fields carry only the upper bytes of
 * a 32-bit float and are padded with zero low bytes on reading and cut back to the same bytes on
 * writing. Four-byte reads equal to the float limits within 0.000001 return the exact limit
 * constant.
 */
using CommonMxCommunication.DeviceStructs;
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class FloatModbusConveter : BaseSimpleTypeConverter
    {
        [DataMember]
        private readonly int _dataLength;

        public FloatModbusConveter(int dataLength)
        {
            _dataLength = dataLength;
        }

        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
			switch (_dataLength)
			{
                case 2:
                    // Raw bytes fill the two most significant positions of the little-endian
                    // float, so the low mantissa bits read as zero.
                    return BitConverter.ToSingle(new byte[] { 0, 0, rawValue[0], rawValue[1]}, 0);
				case 3:
					return BitConverter.ToSingle(new byte[] { 0, rawValue[0], rawValue[1], rawValue[2] }, 0);
				case 4:
					if (rawValue.Length != 4)
					{
						// A shorter array is right-aligned with zero low bytes, matching the 2-
						// and 3-byte cases.
						rawValue = NormalizeArray(rawValue);
					}

					if (isPredefinedValue)
					{
						if (BitConverter.ToSingle(rawValue, 0) > float.MaxValue)
						{
							return float.MaxValue;
						}

						if (BitConverter.ToSingle(rawValue, 0) < float.MinValue)
						{
							return float.MinValue;
						}
					}

					// Returns the exact float.MaxValue or float.MinValue constant when the read
					// value sits within 0.000001 of that limit.
					if (Math.Abs(float.MaxValue - BitConverter.ToSingle(rawValue, 0)) < 0.000001)
					{
						return float.MaxValue;
					}

					if (Math.Abs(float.MinValue - BitConverter.ToSingle(rawValue, 0)) < 0.000001)
					{
						return float.MinValue;
					}

					return BitConverter.ToSingle(rawValue, 0);
				case 8:
					return BitConverter.ToDouble(rawValue, 0);
				default:
					// Any length other than 2, 3, 4 or 8 is rejected, with the Float value type
					// name as the parameter name.
					throw new ArgumentOutOfRangeException(ValueTypes.Float.ToString());
			}
        }

        private static byte[] NormalizeArray(IReadOnlyList<byte> array)
        {
            var newArray = new byte[4];

            for (var i = 0; i < array.Count; i++)
            {
                // Places the input at the end of the 4-byte array; e.g. {a, b} becomes {0, 0, a,
                // b}.
                newArray[newArray.Length - array.Count + i] = array[i];
            }

            return newArray;
        }

        public override byte[] ConvertBack(object value)
        {
            if (_dataLength < 5)
            {
                // Drops the 4 - _dataLength low bytes, so e.g. a 2-byte field keeps bytes 2 and 3,
                // the same ones Convert reads back.
                return BitConverter.GetBytes((float)value).Skip(4 - _dataLength).ToArray();
            }

            // Lengths from 5 up return all 8 bytes of a double.
            return BitConverter.GetBytes((double)value).ToArray();
        }

        public override string ValueType => $"{Resources.ConfigurationProtocol_FloatValueType} {_dataLength * 8}";
    }
}
