// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// the link between the configurator and one device. A protocol library implements it; the
// configurator reads and writes parameters and attributes through it and asks it for services.
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.Interfaces;
using Configurer.CommonObjects.ProjectClasses;
using Attribute = Configurer.CommonObjects.ConfigurationClasses.Attribute;

namespace Configurer.CommonObjects.CommunicationClasses
{
    public interface IDeviceCommunication
    {
        string ProtocolName { get; }

        string Address { get; }

        /// <summary>
        /// The version of the device's firmware or algorithm.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// A hash that identifies the device's algorithm, if it has one.
        /// </summary>
        string IdentityHash { get; }

        /// <summary>
        /// A short text shown beside the device (such as its factory number).
        /// </summary>
        string AdditionalInfo { get; }

        Bitmap OnlineImage { get; }

        Bitmap OfflineImage { get; }

        /// <summary>
        /// The device this communication was last read as.
        /// </summary>
        Device CurrentDevice { get; set; }

        /// <summary>
        /// The configurations that can be loaded into this device.
        /// </summary>
        List<IDeviceConfiguration> DeviceConfigurations { get; set; }

        ICommunicationSettings GetCommunicationSettings();

        Task<ReadWriteResult> WriteParameters(IEnumerable<Parameter> parameters);

        Task<Dictionary<Parameter, object>> ReadParametersValues(IEnumerable<Parameter> parameters);

        /// <summary>
        /// Reads the parameters' values from the device into the parameters.
        /// </summary>
        Task<ReadWriteResult> UpdateParameters(IEnumerable<Parameter> parameters);

        Task<ReadWriteResult> WriteAttributes(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes);

        Task<ReadWriteResult> UpdateAttributes(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes);

        Task<Dictionary<Attribute, object>> ReadAttributesValues(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes);

        Task<Device> RereadDevice(string password, CancellationToken cancellationToken);

        Task<bool> Ping(CancellationToken cancellationToken);

        Task<DeviceOnlineStatus> CheckIsOnline();

        /// <summary>
        /// The service registered under the name of T, or null.
        /// </summary>
        T GetService<T>() where T : class;

        IDictionary<string, IDeviceService> GetServices();

        IReadOnlyDictionary<string, IDeviceService> CommunicationServices { get; }
    }
}
