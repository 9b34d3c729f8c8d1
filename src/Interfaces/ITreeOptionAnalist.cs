/*
 * Sets options on a node and reports findings by adding entries to the caller's list of additional
 * statuses.
 */
using System.Collections.Generic;
using Configurer.CommonObjects.DeviceInfoClasses;
using CommonMxCommunication.DeviceStructs;

namespace CommonMxCommunication.Interfaces
{
    public interface ITreeOptionAnalist
    {
        void SetNodeOptions(Node node, List<AdditionalStatus> additionalStatuses);
    }
}
