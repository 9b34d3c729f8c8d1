// Stand-in for the configurator's brand strings (Jalmenex.Configurer.Brand.Properties): the
// application title used inside messages.
namespace Jalmenex.Configurer.Brand.Properties
{
    public static class Resources
    {
        public static string AppTitleMessage => "Jalmenex Configurer";
        public static string AppTitleMessageLowecase => "jalmenex configurer";
    }
}
