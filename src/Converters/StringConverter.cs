/*
 * Decodes and encodes text fields using the code page of the device's main locale, chosen from the
 * stored locale list. Reading strips configured invalid characters, and writing pads short text
 * with zero bytes up to the field length.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using CommonMxCommunication.Helpers;
using Jalmenex.Common.Tools.Extensions;
using Jalmenex.Configurer.Localization.Properties;
using Jalmenex.Configuration;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class StringConverter : BaseSimpleTypeConverter
    {
        [DataMember]
        private readonly int _dataLength;
        [DataMember]
        private readonly IEnumerable<int> _locales;

        public StringConverter(int dataLength, IEnumerable<int> locales)
        {
            _dataLength = dataLength;
            _locales = locales;
        }

        public override object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            int codePage;

            try
            {
                codePage = SupportedLanguages.GetTableCodeByLocale(SupportedLanguages.GetMainDevLocale(_locales));
            }
            catch (KeyNotFoundException)
            {
                // Code page 1251 is used when the locale has no code page entry.
                codePage = 1251;
            }
            
            // Every occurrence of Config.InvalidCharachters is removed from the decoded text, so
            // padding bytes can disappear here.
            return Encoding.GetEncoding(codePage).GetString(rawValue.ToArray()).ReplaceAll(Config.InvalidCharachters, "");
        }

        public override byte[] ConvertBack(object value)
        {
            int codePage;

            try
            {
                codePage = SupportedLanguages.GetTableCodeByLocale(SupportedLanguages.GetMainDevLocale(_locales));
            }
            catch (KeyNotFoundException)
            {
                codePage = 1251;
            }

            var array = Encoding.GetEncoding(codePage).GetBytes((string) value);

            // Short text is padded with zero bytes to _dataLength; e.g. 3 encoded bytes in an
            // 8-byte field get 5 zeros. Longer text is returned unshortened.
            if (array.Length < _dataLength)
            {
                var padding = new byte[_dataLength - array.Length];

                for (var i = 0; i < padding.Length; i++)
                {
                    padding[i] = 0;
                }

                array = array.Concat(padding).ToArray();
            }

            return array;
        }

        public override string ValueType => $"{Resources.ConfigurationProtocol_StringValueType} {_dataLength * 8}";
    }
}
