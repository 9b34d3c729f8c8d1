/*
 * Copies values from the clipboard into a device's parameters. Each parameter is matched to a
 * clipboard item by its communication Id, and IsPasteAvailable decides whether that item fits the
 * parameter.
 */
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.Interfaces;
using Configurer.CommonObjects.ProjectClasses;

namespace CommonMxCommunication.Helpers
{
    public class DevicePasteHelper : IDevicePasteHelper
    {
        private Clipboard Clipboard { get; }

        public DevicePasteHelper(Clipboard clipboard)
        {
            Clipboard = clipboard;
        }

        public bool PasteFromClipboard(Device device, bool wasPasted)
        {
            foreach (var parameter in device.AllDeviceParameters)
            {
                var parameterFromClipboard = Clipboard.GetClipboardItemById(parameter.CommunicationParameters.Id);
                if (parameterFromClipboard != null && parameter.IsPasteAvailable(parameterFromClipboard as Parameter))
                {
                    parameter.Value = parameterFromClipboard.GetValue();
                    wasPasted = true;
                }
            }

            // The incoming flag is passed through, so a caller can chain several pastes; it
            // becomes true if any parameter took a value.
            return wasPasted;
        }
    }
}
