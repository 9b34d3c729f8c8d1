// Shared helpers of the tests: stand-in devices (the demo device or a small one described in the
// test), the communication to them, reading them through the library, and the library's log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommonMxCommunication;
using CommonMxCommunication.DeviceStructs;
using ConfiguratorSide;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.ProjectClasses;

namespace CommonMxCommunication.Tests
{
    internal static class TestDevices
    {
        /// <summary>Password of the devices made by Describe.</summary>
        public const string Password = "pw";

        /// <summary>stubs/devices/demo-device.xml, found from the test's folder upwards.</summary>
        public static string DemoPath
        {
            get
            {
                for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
                {
                    var path = Path.Combine(folder.FullName, "stubs", "devices", "demo-device.xml");
                    if (File.Exists(path))
                        return path;
                }
                throw new FileNotFoundException("stubs/devices/demo-device.xml not found above the test folder.");
            }
        }

        public static StandInMxDeviceCommunication Demo() => new StandInMxDeviceCommunication(StandInDevice.Load(DemoPath));

        /// <summary>A device description (protocol 4.1, password "pw") with the given node trees.</summary>
        public static string Describe(string trees) =>
            $"<device name='Test device' firmware='1.0' factoryNumber='T-1' protocol='4.1' password='{Password}'>{trees}</device>";

        /// <summary>A communication to a new stand-in device with the given node trees.</summary>
        public static StandInMxDeviceCommunication Connect(string trees) =>
            new StandInMxDeviceCommunication(StandInDevice.Parse(Describe(trees)));

        /// <summary>As Connect, with a device that runs algorithm "Boiler", group 12, number 3, version 1.2.</summary>
        public static StandInMxDeviceCommunication ConnectWithAlgorithm(string trees) =>
            new StandInMxDeviceCommunication(StandInDevice.Parse(Describe(trees).Replace("<device ",
                "<device algorithmName='Boiler' algorithmGroup='12' algorithmNumber='3' algorithmVersion='1.2' ")));

        /// <summary>Reads the device's configuration as the configurator does.</summary>
        public static async Task<Device> ReadAsync(StandInMxDeviceCommunication communication, string password)
        {
            var master = await communication.GetModbusMaster();
            return await new DeviceModbusConnection(master, communication.ModbusAddress)
                .ReadConfigurationAsync(communication, password, new List<AdditionalStatus>(), CancellationToken.None);
        }

        /// <summary>The device's program file decoded by the library.</summary>
        public static MxProtocolDevice Decode(StandInDevice device) =>
            new DeviceSerializer(device.Files[StandInDevice.CurrentProgramFile], device.Description.Name,
                device.Description.ProtocolVersion, new List<AdditionalStatus>()).ReadConfiguration(device.Password);

        /// <summary>The lines the library logs while the action runs.</summary>
        public static List<string> CaptureLog(Action action)
        {
            var listener = new LineListener();
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return listener.Lines;
        }

        private class LineListener : TraceListener
        {
            public List<string> Lines { get; } = new List<string>();

            public override void Write(string message) => WriteLine(message);

            public override void WriteLine(string message)
            {
                lock (Lines)
                    Lines.Add(message);
            }
        }
    }
}
