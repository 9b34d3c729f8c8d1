/*
 * Supplies the zero value for each protocol value type, typed as the kind of value stored for it:
 * float, long, ulong, a fixed-point number, a date, a time span or a string.
 */
using Configurer.CommonObjects.ValueTypes;
using CommonMxCommunication.Converters;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Interfaces;
using System;

namespace CommonMxCommunication.Helpers
{
    public static class ProtocolDefaultValues
    {
        /// <summary>
        /// Dates and date-times default to this base date, 1 January 2000, rather than
        /// DateTime.MinValue.
        /// </summary>
        public static readonly DateTime BaseProtocolDate = new DateTime(2000, 01, 01);

        public const int UintSize = sizeof(uint);

        public static object GetDefaultValue(ValueTypes type, IModbusValueConverter converter)
        {
            switch (type)
            {
                case ValueTypes.Float:
                    return 0f;
                case ValueTypes.Signed:
                    return 0L;
                case ValueTypes.FixPointFloat:
                    // A fixed-point zero keeps the converter's point position, so this case needs
                    // a FixPointConverter; any other converter makes the cast throw
                    // InvalidCastException.
                    return new FixPoint(0, ((FixPointConverter)converter).PointPosition);
                case ValueTypes.Unsigned:
                case ValueTypes.Stream:
                    return 0ul;
                case ValueTypes.DateTime:
                case ValueTypes.Date:
                    return BaseProtocolDate;
                case ValueTypes.Time:
                    return new TimeSpan();
                case ValueTypes.String:
                    return string.Empty;
                default:
                    // Value types not handled above raise ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
