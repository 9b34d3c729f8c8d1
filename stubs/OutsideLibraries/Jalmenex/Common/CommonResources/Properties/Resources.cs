// Stand-in for the maker's common resources (Jalmenex.Common.CommonResources.Properties): texts
// shared by the configurator's libraries.
namespace Jalmenex.Common.CommonResources.Properties
{
    public static class Resources
    {
        /// <summary>Text shown instead of a value that carries a device error code.</summary>
        public static string DeviceErrorCode => "Device error code {0}";
    }
}
