/*
 * Reads and writes two's-complement integers of DataLength little-endian bytes as long values.
 * Subclasses reuse ConvertSigned and ConvertBackSigned for derived types.
 */
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class SignedModbusConverter : BaseSimpleTypeConverter
    {
        [DataMember]
        protected readonly int DataLength;

        public SignedModbusConverter(int dataLength)
        {
            DataLength = dataLength;
        }

        protected long ConvertSigned(byte[] rawValue)
        {
            // Bit 7 of byte DataLength - 1, the most significant one, gives the sign; rawValue
            // needs at least DataLength bytes.
            var negative = (rawValue.Take(DataLength).Last() & 0x80) == 0x80;

            var newRawValue = new byte[8];

            if (negative)
            {
                // Sign extension fills the unused high bytes with 0xFF; e.g. DataLength 2 and
                // {0xFE, 0xFF} read as -2.
                for (int i = 7; i >= DataLength; i--)
                {
                    newRawValue[i] = 0xFF;
                }
            }

            for (int i = 0; i < DataLength; i++)
            {
                newRawValue[i] = rawValue[i];
            }

            return BitConverter.ToInt64(newRawValue, 0);
        }

        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            return ConvertSigned(rawValue);
        }

        protected byte[] ConvertBackSigned(long value)
        {
            // Keeps the low DataLength bytes, so -2 in two bytes becomes {0xFE, 0xFF}.
            return BitConverter.GetBytes(value).Take(DataLength).ToArray();
        }

        public override byte[] ConvertBack(object value)
        {
            return ConvertBackSigned((long) value);
        }

        public override string ValueType => $"{Resources.ConfigurationProtocol_SignedValueType} {DataLength * 8}";
    }
}
