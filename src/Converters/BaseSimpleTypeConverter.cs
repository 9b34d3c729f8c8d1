/*
 * Shared base for converters whose value depends only on the current raw bytes. Subclasses supply
 * Convert, ConvertBack and ValueType, and this class adds an Update that needs no earlier value.
 */
using CommonMxCommunication.Interfaces;
using System;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public abstract class BaseSimpleTypeConverter : IModbusValueConverter
    {
        public object Update(byte[] rawValue, object oldValue)
        {
            // oldValue is ignored, so refreshing a simple value is just a fresh Convert of the new
            // bytes.
            return Convert(rawValue);
        }
        
        public abstract object Convert(byte[] rawValue, bool isPredefinedValue = false);
        public abstract byte[] ConvertBack(object value);
        public abstract string ValueType { get; }
    }
}
