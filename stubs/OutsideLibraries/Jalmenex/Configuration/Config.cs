// Stand-in for the configurator's application settings (Jalmenex.Configuration): fixed values
// shared by the configurator.
namespace Jalmenex.Configuration
{
    public static class Config
    {
        /// <summary>Characters removed from text read from a device, such as the zero padding.</summary>
        public static string[] InvalidCharachters { get; } = { "\0" };
    }
}
