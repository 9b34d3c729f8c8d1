// Stand-in for the configurator's object model (Configurer.CommonObjects.ConfigurationClasses):
// what the user may do with a parameter, attribute or catalogue. The short names O, R and W are
// the Modbus map's spelling of the same rights (O reads and writes, R only reads, W only writes).
namespace Configurer.CommonObjects.ConfigurationClasses
{
    public enum AccessRights
    {
        /// <summary>Shown but not editable and not read.</summary>
        Disabled = 0,

        /// <summary>Read from the device, not written.</summary>
        ReadOnly = 1,
        Read = ReadOnly,
        R = ReadOnly,

        /// <summary>Read from and written to the device.</summary>
        ReadWrite = 2,
        O = ReadWrite,

        /// <summary>Written to the device, not read back.</summary>
        W = 3,

        /// <summary>Not shown.</summary>
        Hidden = 4,

        /// <summary>Not shown, together with everything below it.</summary>
        HiddenWithSubCatalogue = 5
    }
}
