// Stand-in for the configurator's object model (Configurer.CommonObjects.DataValidators): checks
// that a value is a T between a minimum and a maximum, both included.
using System;
using System.Runtime.Serialization;
using Configurer.CommonObjects.Interfaces;

namespace Configurer.CommonObjects.DataValidators
{
    [DataContract]
    public class NumericValidator<T> : IValidator, ITypedValidator where T : IComparable<T>
    {
        [DataMember] private readonly T _minValue;
        [DataMember] private readonly T _maxValue;

        public NumericValidator(T minValue, T maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        public T MinValue => _minValue;

        public T MaxValue => _maxValue;

        Type ITypedValidator.ValueType => typeof(T);

        public bool Validate(object value)
        {
            if (!(value is T typed))
            {
                LastErrorMessage = $"The value must be of type {typeof(T).Name}.";
                return false;
            }

            if (typed.CompareTo(_minValue) < 0 || typed.CompareTo(_maxValue) > 0)
            {
                LastErrorMessage = $"The value must be from {_minValue} to {_maxValue}.";
                return false;
            }

            LastErrorMessage = string.Empty;
            return true;
        }

        public string LastErrorMessage { get; private set; }
    }
}
