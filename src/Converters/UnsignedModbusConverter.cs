/*
 * Reads and writes unsigned little-endian integers as ulong values. The date, date-time, time and
 * enum converters build on ConvertUnsigned and ConvertBackUnsigned.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class UnsignedModbusConverter : BaseSimpleTypeConverter
    {
        [DataMember]
        protected readonly int DataLength;

        public UnsignedModbusConverter(int dataLength) 
        {
            DataLength = dataLength;
        }

        protected ulong ConvertUnsigned(byte[] rawValue)
        {
            var shiftLength = 0;
            ulong result = 0;

            foreach (byte octet in rawValue)
            {
                ulong temp = octet;
                // Byte i is shifted by 8 * i, so {0x34, 0x12} gives 0x1234, which is 4660; every
                // byte of rawValue is used, whatever DataLength is.
                result |= temp << shiftLength;
                shiftLength += 8;
            }

            return result;
        }

        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            return ConvertUnsigned(rawValue);
        }

        protected byte[] ConvertBackUnsigned(ulong value)
        {
           // Keeps the low DataLength bytes, dropping high ones; e.g. 0x1234 with DataLength 1
           // gives {0x34}.
           return BitConverter.GetBytes(value).Take(DataLength).ToArray();
        }

        public override byte[] ConvertBack(object value)
        {
           return ConvertBackUnsigned((ulong) value);
        }

        public override string ValueType => $"{Resources.ConfigurationProtocol_UnsignedValueType} {DataLength * 8}";
    }
}
