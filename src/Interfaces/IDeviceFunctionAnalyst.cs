/*
 * Examines a protocol device together with its communication object and reports findings by adding
 * entries to the caller's list of additional statuses.
 */
using System.Collections.Generic;
using Configurer.CommonObjects.DeviceInfoClasses;
using CommonMxCommunication.Communications;
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces
{
    public interface IDeviceFunctionAnalyst
    {
        void ServiceAnalysys(
            MxProtocolDevice device,
            MxDeviceCommunication communication,
            List<AdditionalStatus> additionalStatuses);
    }
}
