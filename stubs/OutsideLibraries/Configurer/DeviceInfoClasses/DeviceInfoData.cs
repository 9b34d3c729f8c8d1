// Stand-in for the configurator's device information (Configurer.CommonObjects.DeviceInfoClasses):
// what the firmware update needs to know about a device: its package id, its version and the
// category folder its firmware is kept under.
namespace Configurer.CommonObjects.DeviceInfoClasses
{
    public class DeviceInfoData
    {
        public DeviceInfoData(string number, string version, string category)
        {
            Number = number;
            Version = version;
            Category = category;
        }

        /// <summary>
        /// The device's firmware package id ("group.number" for algorithm devices).
        /// </summary>
        public string Number { get; }

        /// <summary>
        /// The version the device runs now.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// The folder under the firmware files folder that holds the device's firmware.
        /// </summary>
        public string Category { get; }
    }
}
