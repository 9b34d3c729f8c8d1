using Jalmenex.Configurer.Localization.Properties;
using System.Runtime.Serialization;
using Configurer.CommonObjects.Interfaces;

namespace CommonMxCommunication.Validators
{
    /// <summary>
    ///     Класс предназначен для валидации строковых значений
    /// </summary>
    [DataContract]
    public class StringValidator : IValidator
    {
        /// <summary>
        /// DataMember so the limit survives serialization together with the device description.
        /// </summary>
        [DataMember] private readonly int _stringMaxSize;

        public StringValidator(int valueSize)
        {
            _stringMaxSize = valueSize;
        }

        /// <summary>
        ///     Проверяет параметр на соответствие типу string и длину строки.
        ///     Если значение не валидно, в свойстве <see cref="LastErrorMessage" /> ложится сообщение, почему значение было
        ///     признано невалидным.
        /// </summary>
        /// <param name="value">Проверяемое значение</param>
        /// <returns>Является ли введенное значение допустимым для этого валидатора</returns>
        public bool Validate(object value)
        {
            // Any non-string value, including null, fails as wrong format before the length check.
            var stringValue = value as string;

            if (stringValue == null)
            {
                LastErrorMessage = Resources.ParamValueWrongFormatError;
                return false;
            }

            // The length is counted in UTF-16 characters, not bytes; an empty string is valid.
            if (stringValue.Length > _stringMaxSize)
            {
                LastErrorMessage = string.Format(Resources.StringMaxLengthError, _stringMaxSize);
                return false;
            }

            LastErrorMessage = string.Empty;
            return true;
        }

        /// <summary>
        ///     Последнее сообщение об ошибке. Заполняется во время проверки <see cref="Validate(object)" /> при обнаружении одной
        ///     из ошибок.
        /// </summary>
        public string LastErrorMessage { get; private set; }

        /// <summary>
        /// Validators with the same maximum length are equal, and the hash is that length, so equal
        /// ones collide as intended.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as StringValidator;
            return other != null && Equals(other);
        }

        protected bool Equals(StringValidator other)
        {
            return _stringMaxSize == other._stringMaxSize;
        }

        public override int GetHashCode()
        {
            return _stringMaxSize;
        }
    }
}
