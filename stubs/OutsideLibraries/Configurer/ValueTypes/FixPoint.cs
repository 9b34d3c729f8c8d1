// Stand-in for the configurator's object model (Configurer.CommonObjects.ValueTypes): a
// fixed-point number, an integer Value with PointPosition digits after the decimal point
// (Value 1234 with PointPosition 2 is 12.34; a negative position multiplies by ten instead).
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Configurer.CommonObjects.ValueTypes
{
    [DataContract]
    public class FixPoint : IComparable<FixPoint>, IComparable, IEquatable<FixPoint>
    {
        public FixPoint(long value, int pointPosition)
        {
            Value = value;
            PointPosition = pointPosition;
        }

        /// <summary>
        /// The number as stored on the device, without the point.
        /// </summary>
        [DataMember]
        public long Value { get; set; }

        /// <summary>
        /// Digits after the decimal point.
        /// </summary>
        [DataMember]
        public int PointPosition { get; private set; }

        /// <summary>
        /// The number the fixed-point value stands for.
        /// </summary>
        public decimal ToDecimal()
        {
            decimal result = Value;
            for (var i = 0; i < PointPosition; i++)
                result /= 10;
            for (var i = 0; i > PointPosition; i--)
                result *= 10;
            return result;
        }

        public int CompareTo(FixPoint other)
        {
            return other is null ? 1 : ToDecimal().CompareTo(other.ToDecimal());
        }

        public int CompareTo(object obj)
        {
            if (obj is null)
                return 1;
            if (obj is FixPoint other)
                return CompareTo(other);
            throw new ArgumentException("Object is not a FixPoint.", nameof(obj));
        }

        /// <summary>
        /// Equal when they stand for the same number, whatever their point positions.
        /// </summary>
        public bool Equals(FixPoint other) => !(other is null) && ToDecimal() == other.ToDecimal();

        public override bool Equals(object obj) => Equals(obj as FixPoint);

        public override int GetHashCode() => ToDecimal().GetHashCode();

        public override string ToString()
        {
            var digits = Math.Max(PointPosition, 0);
            return ToDecimal().ToString("F" + digits, CultureInfo.CurrentCulture);
        }
    }
}
