// Stand-in for the configurator's object model (Configurer.CommonObjects.ConfigurationClasses):
// a named value that describes a parameter (its unit, minimum, maximum...).
using System.Runtime.Serialization;

namespace Configurer.CommonObjects.ConfigurationClasses
{
    [DataContract(IsReference = true)]
    [KnownType(nameof(GetKnownTypes))]
    public class Attribute
    {
        public Attribute(string name, object value, AccessRights accessRights, ElementType elementType,
            ElementDesiredView desiredView)
        {
            Name = name;
            Value = value;
            AccessRights = accessRights;
            ElementType = elementType;
            DesiredView = desiredView;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public object Value { get; set; }

        [DataMember]
        public AccessRights AccessRights { get; private set; }

        [DataMember]
        public ElementType ElementType { get; private set; }

        [DataMember]
        public ElementDesiredView DesiredView { get; private set; }

        public override string ToString() => $"{Name}: {Value}";

        private static System.Collections.Generic.IEnumerable<System.Type> GetKnownTypes() =>
            Helpers.ObjectModelKnownTypes.Types;
    }
}
