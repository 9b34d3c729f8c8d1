// Stand-in for the configurator's firmware model (Configurer.CommonObjects.Firmware):
// the outcome of downloading one firmware package.
namespace Configurer.CommonObjects.Firmware
{
    public enum DownloadResult
    {
        Success,
        /// <summary>The package source could not be reached.</summary>
        WebException,
        Failed
    }
}
