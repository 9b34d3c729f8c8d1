// Stand-in for the configurator's object model (Configurer.CommonObjects.DataValidators): checks
// that the choice selected in an enumeration value lies between the first and the last choice.
using System;
using System.Runtime.Serialization;
using Configurer.CommonObjects.Interfaces;
using Configurer.CommonObjects.ValueTypes;
using Enum = Configurer.CommonObjects.ValueTypes.Enum;

namespace Configurer.CommonObjects.DataValidators
{
    [DataContract]
    public class EnumValidator : IValidator, ITypedValidator
    {
        [DataMember] private readonly Enum _minValue;
        [DataMember] private readonly Enum _maxValue;

        public EnumValidator(Enum minValue, Enum maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        Type ITypedValidator.ValueType => typeof(EnumValue);

        public bool Validate(object value)
        {
            if (!(value is EnumValue enumValue) || enumValue.SelectedValue == null)
            {
                LastErrorMessage = "The value must be one of the listed choices.";
                return false;
            }

            var selected = enumValue.SelectedValue.Value;
            if ((_minValue != null && selected < _minValue.Value) || (_maxValue != null && selected > _maxValue.Value))
            {
                LastErrorMessage = $"The choice must be from {_minValue} to {_maxValue}.";
                return false;
            }

            LastErrorMessage = string.Empty;
            return true;
        }

        public string LastErrorMessage { get; private set; }
    }
}
