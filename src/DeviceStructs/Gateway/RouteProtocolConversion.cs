using System.Runtime.Serialization;

namespace CommonMxCommunication.DeviceStructs.Gateway
{
    /// <summary>
    /// Serialized by name, so renaming members breaks stored data.
    /// </summary>
    [DataContract]
    public enum RouteProtocolConversion
    {
        [EnumMember] N, // Нет преобразования

        [EnumMember] A, // Преобразование в ASCII

        [EnumMember] R, // Передача необработанных данных

        [EnumMember] P  // Преобразование в протокол прибора
    }
}
