// Stand-in for the configurator's firmware services (Configurer.CommonObjects.Services.FirmwareServices):
// an update from a firmware file the user picks.
using System.Collections.Generic;

namespace Configurer.CommonObjects.Services.FirmwareServices
{
    public interface IFirmwareFileUpdate
    {
        /// <summary>
        /// The filter for a file dialog.
        /// </summary>
        string FileFormatFilter { get; }

        IReadOnlyList<string> AllowedFileFormats { get; }

        /// <summary>
        /// The firmware file to write.
        /// </summary>
        string FilePath { get; set; }
    }
}
