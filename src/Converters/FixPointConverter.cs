/*
 * Reads a signed integer field and pairs it with a decimal point position taken from the node's
 * PointPosition modificator, giving a FixPoint value. Writing back stores only the integer,
 * because the position belongs to the field and not to its bytes.
 */
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.ExtensionMethods;
using CommonMxCommunication.Interfaces;
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Linq;
using System.Runtime.Serialization;
using ValueTypes = Configurer.CommonObjects.ValueTypes;

namespace CommonMxCommunication.Converters
{
    [DataContract]
    public class FixPointConverter : IModbusValueConverter
    {
        [DataMember]
        private int _dataLength;
        [DataMember]
        internal readonly int PointPosition;

        public FixPointConverter(int dataLength, Node node)
        {
            _dataLength = dataLength;

            var pointPosModificator = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.PointPosition);
            var signedConverter = new SignedModbusConverter(1);

            // The position is one signed byte, so e.g. 0xFE gives -2; with no modificator value it
            // is 0.
            PointPosition = pointPosModificator.Value != null ? System.Convert.ToInt32(signedConverter.Convert(pointPosModificator.Value)) : 0;
        }
        
        public object Convert(byte[] rawValue, bool isPredefinedValue = false)
        {
            return new ValueTypes.FixPoint((long) new SignedModbusConverter(_dataLength).Convert(rawValue), PointPosition);
        }

        public byte[] ConvertBack(object value)
        {
            var fixPoint = (ValueTypes.FixPoint) value;
            // Only the raw integer is written, sign-truncated to _dataLength bytes.
            return new SignedModbusConverter(_dataLength).ConvertBack(fixPoint.Value);
        }

        public object Update(byte[] rawValue, object oldValue)
        {
            var fixPoint = (ValueTypes.FixPoint) oldValue;
            // Keeps the point position of the previous value rather than this converter's
            // PointPosition.
            return new ValueTypes.FixPoint((long)new SignedModbusConverter(_dataLength).Convert(rawValue), fixPoint.PointPosition);
        }

        public string ValueType => $"{Resources.ConfigurationProtocol_FixPointValueType} {_dataLength * 8}";
    }
}
