/*
 * Wraps a simple numeric converter of type T and reports device error codes instead of a number
 * when the top nibble of the last byte is set. Each code is shown through the supplied string
 * table when it has an entry, otherwise through a generic formatted error text. Writing back and
 * the value type are handed straight to the wrapped converter.
 */
using CommonMxCommunication.Interfaces;
using Jalmenex.Common.CommonResources.Properties;
using CommonMxCommunication.Properties;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class DecimalWithErrorCodeConveter<T> : IModbusValueConverter where T : BaseSimpleTypeConverter
    {
        [DataMember]
        private T _baseConvertor;

        [DataMember]
        protected readonly int _dataLength;

        [DataMember]
        private readonly IDictionary<int, string> _strings;

        public DecimalWithErrorCodeConveter(int dataLength, IDictionary<int, string> strings)
        {
            _dataLength = dataLength;
            _strings = strings;
            // Needs T to have a public constructor taking one int, or CreateInstance throws.
            _baseConvertor = (T) Activator.CreateInstance(typeof(T), dataLength);
        }

        protected virtual bool IsErrorCode(byte[] rawValue, out int code)
        {
            // The byte at _dataLength - 1 is the most significant one in the little-endian layout;
            // e.g. 0xF3 there marks error code 243, while 0xE3 is read as a normal number.
            if ((rawValue[_dataLength - 1] & 0xF0) == 0xF0)
            {
                code = rawValue[_dataLength - 1];
                return true;
            }
            code = -1;
            return false;
        }

        public virtual object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            if (IsErrorCode(rawValue, out var code))
            {
                if (_strings?.ContainsKey(code) == true)
                {
                    return _strings[code];
                }

                return string.Format(ErrorCodeResources.Err, code);
            }
            else
            {
                return _baseConvertor.Convert(rawValue);
            }
        }

        public virtual byte[] ConvertBack(object value)
        {
            // Error texts are never turned back into bytes; the value must be one the wrapped
            // converter accepts.
            return _baseConvertor.ConvertBack(value);
        }

        public virtual object Update(byte[] rawValue, object oldValue)
        {
            return Convert(rawValue);
        }

        public string ValueType => _baseConvertor.ValueType;
    }
}
