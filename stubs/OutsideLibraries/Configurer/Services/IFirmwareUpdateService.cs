// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// updating a device's firmware, from a file the user picks or from the firmware kept locally.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Services.FirmwareServices;

namespace Configurer.CommonObjects.Services
{
    public interface IFirmwareUpdateService : IDeviceService
    {
        /// <summary>
        /// Shown to the user before an update starts.
        /// </summary>
        string UpdateInfoMessage { get; }

        /// <summary>
        /// Shown to the user after an update.
        /// </summary>
        string UpdateFinalMessage { get; set; }

        /// <summary>
        /// Further commands the configurator may offer beside the update.
        /// </summary>
        IEnumerable<AdditionalUpdateServiceCommand> AdditionalCommands { get; }

        /// <summary>
        /// The update from a file.
        /// </summary>
        IFirmwareFileUpdate FileFirmwareUpdate { get; }

        /// <summary>
        /// The firmware available locally for this device.
        /// </summary>
        IFirmwareContentUpdate ContentFirmwareUpdate { get; }

        bool IsUpdateProgressReportable { get; }

        /// <summary>
        /// Updates from the selected firmware or file; true on success.
        /// </summary>
        Task<bool> UpdateFirmware(IProgress<int> progress = null);

        Task<bool> UpdateFirmware(UpdateType updateType, IProgress<int> progress = null);
    }
}
