// Stand-in for the configurator's object model (Configurer.CommonObjects.ConfigurationClasses):
// one parameter of a device: its name, kind, rights, attributes, options, the way it is reached
// on the device (CommunicationParameters), its value and the validator that checks that value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.DataValidators;
using Configurer.CommonObjects.Interfaces;

namespace Configurer.CommonObjects.ConfigurationClasses
{
    [DataContract(IsReference = true)]
    [KnownType(nameof(GetKnownTypes))]
    public class Parameter : IDeviceLocales, IClipboardItem
    {
        [DataMember]
        private object _value;

        public Parameter(string name, string noName, IEnumerable<int> locales, AccessRights accessRights,
            ElementType elementType, List<Attribute> attributes, List<IOption> options,
            IParametersCommunication communicationParameters, object value, ParameterCatalogue parent,
            IValidator validator, ElementDesiredView desiredView, string suffix, bool isOperative)
        {
            Name = name;
            NoName = noName;
            Locales = locales?.ToArray() ?? new int[0];
            AccessRights = accessRights;
            ElementType = elementType;
            Attributes = attributes ?? new List<Attribute>();
            Options = options ?? new List<IOption>();
            CommunicationParameters = communicationParameters;
            _value = value;
            Parent = parent;
            Validator = validator;
            DesiredView = desiredView;
            Suffix = suffix ?? string.Empty;
            IsOperative = isOperative;
        }

        #region Description

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string NoName { get; private set; }

        public string FullName => ParameterCatalogue.JoinFullName(Parent, Name);

        [DataMember]
        public int[] Locales { get; private set; }

        [DataMember]
        public AccessRights AccessRights { get; private set; }

        [DataMember]
        public ElementType ElementType { get; private set; }

        [DataMember]
        public List<Attribute> Attributes { get; private set; }

        [DataMember]
        public List<IOption> Options { get; private set; }

        [DataMember]
        public ParameterCatalogue Parent { get; private set; }

        [DataMember]
        public IValidator Validator { get; private set; }

        [DataMember]
        public ElementDesiredView DesiredView { get; private set; }

        /// <summary>
        /// The unit shown after the value.
        /// </summary>
        [DataMember]
        public string Suffix { get; private set; }

        /// <summary>
        /// The value changes while the device works (it is watched rather than configured).
        /// </summary>
        [DataMember]
        public bool IsOperative { get; private set; }

        /// <summary>
        /// How the parameter is reached on the device.
        /// </summary>
        [DataMember]
        public IParametersCommunication CommunicationParameters { get; private set; }

        public void UpdateName(string name)
        {
            Name = name;
        }

        #endregion

        #region Value

        /// <summary>
        /// The value; setting a different one marks the parameter as changed (to be written).
        /// </summary>
        public object Value
        {
            get => _value;
            set
            {
                if (!Equals(_value, value))
                    IsChanged = true;
                _value = value;
            }
        }

        /// <summary>
        /// The value was changed here and not yet written to the device.
        /// </summary>
        [DataMember]
        public bool IsChanged { get; set; }

        /// <summary>
        /// Null when the last update went well.
        /// </summary>
        public ParameterStatus Status { get; set; }

        /// <summary>
        /// Takes a value read from the device. A value of another kind than the parameter holds is
        /// refused; any other value is stored (the parameter then matches the device) and checked
        /// with the validator.
        /// </summary>
        public ParameterUpdateResult UpdateValueFromDevice(object value)
        {
            if (!IsOfHeldKind(value))
            {
                Status = new ErrorStatus($"{FullName}: a value of type {value?.GetType().Name ?? "null"} does not fit {ElementType}.");
                return ParameterUpdateResult.InvalidControlElementValidationType;
            }

            _value = value;
            IsChanged = false;

            if (Validator != null && !Validator.Validate(value))
            {
                Status = new ErrorStatus(Validator.LastErrorMessage);
                return ParameterUpdateResult.OutOfRange;
            }

            Status = null;
            return ParameterUpdateResult.Success;
        }

        /// <summary>
        /// The kind is the one the validator checks, or else the kind of the present value.
        /// </summary>
        private bool IsOfHeldKind(object value)
        {
            if (value == null)
                return false;
            var heldType = (Validator as ITypedValidator)?.ValueType ?? _value?.GetType();
            return heldType == null || heldType.IsInstanceOfType(value);
        }

        #endregion

        #region Clipboard

        public object Id => CommunicationParameters?.Id;

        public object GetValue() => Value;

        /// <summary>
        /// A value copied from source may be pasted here when this parameter is written to the
        /// device, both hold the same kind of value and this parameter's validator accepts it.
        /// </summary>
        public bool IsPasteAvailable(Parameter source)
        {
            if (source == null)
                return false;
            if (AccessRights != AccessRights.ReadWrite && AccessRights != AccessRights.W)
                return false;
            if (source.ElementType != ElementType)
                return false;
            var value = source.GetValue();
            return IsOfHeldKind(value) && (Validator == null || Validator.Validate(value));
        }

        #endregion

        /// <summary>
        /// Same place on the device, same name, kind and rights; the value is not compared.
        /// </summary>
        internal bool HasSameConfiguration(Parameter other)
        {
            return other != null &&
                   Name == other.Name &&
                   ElementType == other.ElementType &&
                   AccessRights == other.AccessRights &&
                   IsOperative == other.IsOperative &&
                   Suffix == other.Suffix &&
                   Locales.SequenceEqual(other.Locales) &&
                   Equals(CommunicationParameters, other.CommunicationParameters);
        }

        public override string ToString() => FullName;

        private static IEnumerable<Type> GetKnownTypes() => Helpers.ObjectModelKnownTypes.Types;
    }
}
