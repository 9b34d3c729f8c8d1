// Stand-in for the configurator's object model (Configurer.CommonObjects.ProjectClasses): a
// device of the user's project: its name, its tree of parameter catalogues, the communication it
// is reached through and the remarks collected while it was read.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Interfaces;

namespace Configurer.CommonObjects.ProjectClasses
{
    [DataContract(IsReference = true)]
    public class Device : IParametersRepository
    {
        /// <param name="rootParameterCatalogue">The top catalogue; null while only the device's identity is known.</param>
        /// <param name="statuses">Kept as given, so remarks the caller adds later are the device's too.</param>
        /// <param name="passwordHash">The hash of the password the device was read with, or null.</param>
        public Device(ParameterCatalogue rootParameterCatalogue, IDeviceCommunication deviceCommunication,
            string deviceName, List<AdditionalStatus> statuses, byte[] passwordHash = null)
        {
            RootParameterCatalogue = rootParameterCatalogue;
            DeviceCommunication = deviceCommunication;
            DeviceName = deviceName;
            Statuses = statuses ?? new List<AdditionalStatus>();
            PasswordHash = passwordHash;
        }

        [DataMember]
        public string DeviceName { get; private set; }

        [DataMember]
        public ParameterCatalogue RootParameterCatalogue { get; private set; }

        [DataMember]
        public IDeviceCommunication DeviceCommunication { get; private set; }

        [DataMember]
        public List<AdditionalStatus> Statuses { get; private set; }

        [DataMember]
        public byte[] PasswordHash { get; private set; }

        /// <summary>
        /// The device was read from the device itself rather than loaded from a project.
        /// </summary>
        public bool IsDeviceOnline { get; set; }

        /// <summary>
        /// Every parameter of every catalogue, depth first; empty without a catalogue tree.
        /// </summary>
        public IReadOnlyList<Parameter> AllDeviceParameters =>
            RootParameterCatalogue?.AllParameters.ToList() ?? new List<Parameter>();

        public IParametersCommunication GetParameterCommunicationById(object id)
        {
            if (id == null)
                return null;
            return AllDeviceParameters.Select(parameter => parameter.CommunicationParameters)
                .FirstOrDefault(communication => communication != null && Equals(communication.Id, id));
        }

        public Parameter GetParameterByCommunication(IParametersCommunication communication)
        {
            if (communication == null)
                return null;
            return AllDeviceParameters.FirstOrDefault(parameter =>
                ReferenceEquals(parameter.CommunicationParameters, communication) ||
                Equals(parameter.CommunicationParameters, communication));
        }

        /// <summary>
        /// Two devices are equal when they have the same name and the same configuration: the same
        /// catalogues and parameters with the same names, kinds, rights and places on the device.
        /// Values are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            if (!(obj is Device other) || DeviceName != other.DeviceName)
                return false;
            if (RootParameterCatalogue == null || other.RootParameterCatalogue == null)
                return RootParameterCatalogue == null && other.RootParameterCatalogue == null;
            return RootParameterCatalogue.HasSameConfiguration(other.RootParameterCatalogue);
        }

        public override int GetHashCode()
        {
            return (DeviceName?.GetHashCode() ?? 0) * 397 ^ AllDeviceParameters.Count;
        }

        public override string ToString() => DeviceName;
    }
}
