/*
 * Copies the values of four device parameters onto an MxDeviceCommunication as strings. Update
 * runs the name, group, number and version lookups in turn. Each lookup takes the first parameter
 * whose ParameterCommunication index equals its constant. Name, group and number become empty when
 * nothing matches, while the version keeps its current value unless that value is null.
 */
using System.Collections.Generic;
using System.Linq;
using CommonMxCommunication.Communications;
using Configurer.CommonObjects.ConfigurationClasses;

namespace CommonMxCommunication.InfrastructureLayer.Details.Services
{
    public class UpdateAlgorithmParametersService
    {
        /// <summary>
        /// Compared with ParameterCommunication.Index. For each constant, only the first parameter
        /// with an equal index is used.
        /// </summary>
        private const int AlgorithmNameParameterUid = 0x2D4200;
        private const int AlgorithmGroupParameterUid = 0x2D5C00;
        private const int AlgorithmNumberParameterUid = 0x2D4300;
        private const int AlgorithmVersionParameterUid = 0x2D4400;
        public void Update(MxDeviceCommunication communication, IReadOnlyList<Parameter> allDeviceParameters)
        {
            UpdateAlgorithmNameParameterValue(communication, allDeviceParameters);
            UpdateAlgorithmGroupParameterValue(communication, allDeviceParameters);
            UpdateAlgorithmNumberParameterValue(communication, allDeviceParameters);
            UpdateAlgorithmVersionParameterValue(communication, allDeviceParameters);
        }

        private static void UpdateAlgorithmNameParameterValue(MxDeviceCommunication communication, IEnumerable<Parameter> allDeviceParameters)
        {
            // Every parameter scanned before a match must carry a ParameterCommunication, or the
            // cast throws. A matching parameter with a null Value throws in ToString.
            var algorithmNameParameter = allDeviceParameters.FirstOrDefault(parameter => ((ParameterCommunication)parameter.CommunicationParameters).Index == AlgorithmNameParameterUid);
            communication.AlgorithmName = algorithmNameParameter != null ? algorithmNameParameter.Value.ToString() : string.Empty;
        }
        
        private static void UpdateAlgorithmGroupParameterValue(MxDeviceCommunication communication, IEnumerable<Parameter> allDeviceParameters)
        {
            var algorithmGroupParameter = allDeviceParameters.FirstOrDefault(parameter => ((ParameterCommunication)parameter.CommunicationParameters).Index == AlgorithmGroupParameterUid);
            communication.AlgorithmGroup = algorithmGroupParameter != null
                ? algorithmGroupParameter.Value.ToString()
                : string.Empty;
        }

        private static void UpdateAlgorithmNumberParameterValue(MxDeviceCommunication communication, IEnumerable<Parameter> allDeviceParameters)
        {
            var algorithmNumberParameter = allDeviceParameters.FirstOrDefault(parameter => ((ParameterCommunication)parameter.CommunicationParameters).Index == AlgorithmNumberParameterUid);
            communication.AlgorithmNumber = algorithmNumberParameter != null
                ? algorithmNumberParameter.Value.ToString()
                : string.Empty;
        }
        
        private static void UpdateAlgorithmVersionParameterValue(MxDeviceCommunication communication, IEnumerable<Parameter> allDeviceParameters)
        {
            var algorithmVersionParameter = allDeviceParameters.FirstOrDefault(parameter => ((ParameterCommunication)parameter.CommunicationParameters).Index == AlgorithmVersionParameterUid);
            // Unlike the other three lookups, a missing version parameter leaves an existing
            // Version untouched and only replaces null with an empty string.
            if (algorithmVersionParameter != null)
                communication.Version = algorithmVersionParameter.Value.ToString();
            else if (communication.Version == null)
                communication.Version = string.Empty;
        }
    }
}
