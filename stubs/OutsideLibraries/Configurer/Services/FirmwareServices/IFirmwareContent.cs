// Stand-in for the configurator's firmware services (Configurer.CommonObjects.Services.FirmwareServices):
// one firmware item on offer for a device.
namespace Configurer.CommonObjects.Services.FirmwareServices
{
    public interface IFirmwareContent
    {
        string Title { get; }

        /// <summary>
        /// Whether this item is chosen when its version is selected.
        /// </summary>
        bool IsChecked { get; }
    }
}
