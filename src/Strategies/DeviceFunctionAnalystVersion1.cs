/*
 * Decides which services a protocol-version-1 device offers by walking its flattened node tree and
 * storing service objects in communication.AvailableServices, keyed by interface name.
 * ServiceAnalysys first checks folders for time, archive, device-info and gateway containers, then
 * checks parameters for the sniffer setting. A failure while creating a service is caught per
 * node, turned into a Warning status and logged, and the walk continues. Services that are not
 * found are only logged at info level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonMxCommunication.Communications;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.DeviceStructs.Sniffer;
using CommonMxCommunication.Interfaces;
using CommonMxCommunication.Interfaces.Auxiliary;
using CommonMxCommunication.Services;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Services;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Strategies
{
    public class DeviceFunctionAnalystVersion1 : IDeviceFunctionAnalyst
    {
        private readonly IArchiveParser _archiveParser;
        public DeviceFunctionAnalystVersion1(IArchiveParser archiveParser)
        {
            // This parser is handed to every ArchiveService the analyst creates.
            _archiveParser = archiveParser;
        }

        public void ServiceAnalysys(MxProtocolDevice device, MxDeviceCommunication communication, List<AdditionalStatus> additionalStatuses)
        {
            AnalyzeFolders(device, communication, additionalStatuses);
            AnalyzeParameters(device, communication, additionalStatuses);
        }

        private void AnalyzeFolders(MxProtocolDevice device, MxDeviceCommunication communication, List<AdditionalStatus> additionalStatuses)
        {
            // The protocol info service is always registered, even when no container tags apply.
            communication.AvailableServices[typeof(IProtocolInfoService).Name] = CreateProtocolInfoService(device.DeviceContainers);
            bool isTimeServiceFound = false;
            bool isArchiveServiceFound = false;
            bool isDeviceInfoContainerServiceFound = false;

            // Keys are overwritten by index assignment, so when several folders match the same
            // container id, the last one in flattened order wins.
            foreach (var node in device.AllNodesFlatten.Where(node => node.IsFolder))
            {
                try
                {
                    // The checks are independent ifs, so one folder can register several services.
                    if (node.Property.FullValue == ContainersId.Time)
                    {
                        communication.AvailableServices[typeof(ITimeService).Name] = new TimeService(communication, node);
                        isTimeServiceFound = true;
                    }

                    if (node.Property.FullValue == ContainersId.Archive)
                    {
                        communication.AvailableServices[typeof(IArchiveService).Name] = new ArchiveService(communication, _archiveParser);
                        isArchiveServiceFound = true;
                    }

                    // The info folder holds the module name; the SNMP folder holds the enterprise number.
                    if (node.Children.Any(child => child.UID == 0x149F00))
                    {
                        // Searches the whole tree for the SNMP folder; if there is none, First
                        // throws, the catch below records a Warning, and no device-info service is
                        // registered for this node.
                        var snmpFolder = device.AllNodesFlatten.First(folder => folder.IsFolder && folder.Children.Any(child => child.UID == 0x125E00));
                        communication.AvailableServices[typeof(IDeviceInfoContainerService).Name] = new DeviceInfoContainerService(node, snmpFolder);
                        isDeviceInfoContainerServiceFound = true;
                    }

                    if (node.Property.FullValue == ContainersId.UniversalGateway)
                    {
                        // A gateway folder is skipped when it has an Access modificator whose
                        // first value byte is 0x04; null or empty values do not match.
                        if(node.Modificators.Any(modificator => modificator.Header == (byte)ModificatorHeader.Access
                            && modificator.Value != null && modificator.Value.Length > 0
                            && modificator.Value[0] == 0x04 )) continue;

                        communication.AvailableServices[typeof(IUniversalGatewayService).Name] = new UniversalGatewayService(device, communication, node);
                    }
                }
                catch (Exception ex)
                {
                    additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Warning, Resources.ServiceCreationError));
                    JalmenexLogging.LogInfoException(typeof(DeviceFunctionAnalystVersion1), nameof(ServiceAnalysys), node?.Name, ex);
                }
            }

            // A missing service is never reported to the user as a status, only written as an info
            // log entry.
            if (!isTimeServiceFound)
                JalmenexLogging.LogInfoMessage(typeof(DeviceFunctionAnalystVersion1), nameof(ServiceAnalysys), string.Empty,
                    Resources.ConfigurationProtocol_TimeServiceNotFound);

            if (!isArchiveServiceFound)
                JalmenexLogging.LogInfoMessage(typeof(DeviceFunctionAnalystVersion1), nameof(ServiceAnalysys), string.Empty,
                    Resources.ConfigurationProtocol_ArchiveServiceNotFound);

            if (!isDeviceInfoContainerServiceFound)
                JalmenexLogging.LogInfoMessage(typeof(DeviceFunctionAnalystVersion1), nameof(ServiceAnalysys), string.Empty,
                    Resources.ConfigurationProtocol_DeviceInfoContainerServiceNotFound);
        }

        private void AnalyzeParameters(MxProtocolDevice device, MxDeviceCommunication communication, List<AdditionalStatus> additionalStatuses)
        {
            foreach (var node in device.AllNodesFlatten.Where(node => !node.IsFolder))
            {
                try
                {
                    // Only a non-folder node with the sniffer UID creates a SnifferService; nameof
                    // yields the same key string as the typeof(...).Name used for folders.
                    if (node.UID == SnifferSettingsUid.Sniffer)
                    {
                        communication.AvailableServices[nameof(ISnifferService)] = new SnifferService(communication, node);
                    }
                }
                catch (Exception ex)
                {
                    additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Warning, Resources.ServiceCreationError));
                    JalmenexLogging.LogInfoException(typeof(DeviceFunctionAnalystVersion1), nameof(ServiceAnalysys), node?.Name, ex);
                }
            }
        }

        private ProtocolInfoService CreateProtocolInfoService(IEnumerable<int> deviceContainers)
        {
            var containerTags = new List<Tuple<string, string>>();

            // Materialises the sequence once so the two Contains calls do not enumerate it twice;
            // an existing IList is reused as is.
            var containerIds = deviceContainers as IList<int> ?? deviceContainers.ToList();
            // The Modbus TCP tag is added only when both the ModbusSlave and UnmTcp containers are
            // present; otherwise the service gets an empty tag list.
            if (containerIds.Contains(ContainersId.ModbusSlave) && containerIds.Contains(ContainersId.UnmTcp))
            {
                containerTags.Add(new Tuple<string, string>
                    (Resources.Protocol, Resources.ModbusTcp));
            }

            return new ProtocolInfoService(containerTags);
        }
    }
}
