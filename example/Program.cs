// Reads an MX device's configuration through the library and prints it:
//   mono example/bin/Debug/net48/Example.exe stubs/devices/demo-device.xml demo
// The device is a stand-in loaded from its description file; the communication is the one the
// configurator application would hand to the library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using CommonMxCommunication;
using ConfiguratorSide;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;

internal static class Program
{
    /// <summary>
    /// Returns 2 when no description file is given, 1 when the configuration read returns null, and
    /// 0 after printing. The optional second argument is passed to the read as the password, or an
    /// empty string when it is missing.
    /// </summary>
    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("Usage: Example.exe <device description file> [password]");
            return 2;
        }

        var communication = new StandInMxDeviceCommunication(StandInDevice.Load(args[0]));
        // Result blocks until the master is available; it is released once the configuration read
        // finishes, before anything is printed.
        var master = communication.GetModbusMaster().Result;
        var statuses = new List<AdditionalStatus>();
        var device = new DeviceModbusConnection(master, communication.ModbusAddress)
            .ReadConfigurationAsync(communication, args.Length > 1 ? args[1] : "", statuses, CancellationToken.None).Result;
        communication.ReleaseModbusMaster();
        if (device == null)
        {
            Console.Error.WriteLine("The device did not answer.");
            return 1;
        }
        communication.CurrentDevice = device;

        Console.WriteLine($"Device: {device.DeviceName} at {communication.Address}, version {communication.Version}, protocol {communication.ProtocolVersion}");
        Console.WriteLine("Statuses:");
        foreach (var status in device.Statuses)
            Console.WriteLine($"  {status}");
        Console.WriteLine("Services:");
        foreach (var service in communication.GetServices().Keys)
            Console.WriteLine($"  {service}");
        Console.WriteLine("Configuration:");
        // With no root catalogue, the Configuration heading is printed with nothing under it.
        if (device.RootParameterCatalogue != null)
            Print(device.RootParameterCatalogue, "  ");
        return 0;
    }

    /// <summary>
    /// Prints the catalogue header, its parameters two spaces deeper, then recurses into each
    /// sub-catalogue with two more spaces of indent. Dates print as yyyy-MM-dd HH:mm:ss and other
    /// values in the invariant culture, so a value of 1.5 with suffix V and indent "  " prints "
    /// Name = 1.5 V (rights)". An empty suffix adds no trailing space.
    /// </summary>
    private static void Print(ParameterCatalogue catalogue, string indent)
    {
        Console.WriteLine($"{indent}[{catalogue.Name}] ({catalogue.AccessRights})");
        foreach (var parameter in catalogue.Parameters)
            Console.WriteLine($"{indent}  {parameter.Name} = {(parameter.Value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(parameter.Value, CultureInfo.InvariantCulture))}"
                + $"{(string.IsNullOrEmpty(parameter.Suffix) ? "" : " " + parameter.Suffix)} ({parameter.AccessRights})");
        foreach (var sub in catalogue.SubCatalogues)
            Print(sub, indent + "  ");
    }
}
