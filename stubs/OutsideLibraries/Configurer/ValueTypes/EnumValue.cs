// Stand-in for the configurator's object model (Configurer.CommonObjects.ValueTypes): the value
// of an enumeration element, that is the list of its possible choices and the selected one.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configurer.CommonObjects.ValueTypes
{
    /// <summary>
    /// One choice of an enumeration: its text and its number on the device.
    /// </summary>
    [DataContract]
    public class Enum
    {
        public Enum(string name, int value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public int Value { get; private set; }

        public override bool Equals(object obj) => obj is Enum other && other.Value == Value && other.Name == Name;

        public override int GetHashCode() => Value;

        public override string ToString() => Name;
    }

    [DataContract]
    public class EnumValue
    {
        public EnumValue(List<Enum> elementPossibleValues, Enum selectedValue)
        {
            ElementPossibleValues = elementPossibleValues ?? new List<Enum>();
            SelectedValue = selectedValue;
        }

        [DataMember]
        public List<Enum> ElementPossibleValues { get; private set; }

        [DataMember]
        public Enum SelectedValue { get; set; }

        /// <summary>
        /// Equal when the same choice is selected out of the same choices.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is EnumValue other && Equals(SelectedValue, other.SelectedValue) &&
            ElementPossibleValues.SequenceEqual(other.ElementPossibleValues);

        public override int GetHashCode() => SelectedValue?.GetHashCode() ?? 0;

        public override string ToString() => SelectedValue?.ToString() ?? string.Empty;
    }
}
