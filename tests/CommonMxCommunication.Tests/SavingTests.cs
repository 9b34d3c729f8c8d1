using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Services;
using ConfiguratorSide;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.Firmware;
using Configurer.CommonObjects.Services;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // A communication saved and loaded with the DataContract serializer, as the
    // configurator keeps it in a project.
    public class SavingTests
    {
        private static MxDeviceCommunication SaveAndLoad(MxDeviceCommunication communication, bool withoutServices = false)
        {
            var serializer = new DataContractSerializer(typeof(MxDeviceCommunication),
                DeviceModbusConnection.KnownTypes.Concat(new[] { typeof(StandInMxDeviceCommunication) }));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, communication);
                // Rewinds the stream so the object is read back from its start.
                stream.Position = 0;
                if (!withoutServices)
                    return (MxDeviceCommunication)serializer.ReadObject(stream);
                // Data saved without the services field.
                var saved = XDocument.Load(stream);
                // Matched by local name to ignore the data contract namespace. Single requires the
                // element to be saved exactly once.
                saved.Root.Elements().Single(element => element.Name.LocalName == "_availableServices").Remove();
                using (var reader = saved.CreateReader())
                    return (MxDeviceCommunication)serializer.ReadObject(reader);
            }
        }

        /// <summary>The demo device at an address of its own, so a loaded communication finds this one.</summary>
        private static StandInDevice Demo(string host)
        {
            var description = DeviceDescription.Load(TestDevices.DemoPath);
            description.Host = host;
            return new StandInDevice(description);
        }

        [Fact]
        public async Task ReadCommunicationComesBackWithItsDeviceAndServices()
        {
            var original = new StandInMxDeviceCommunication(Demo("127.0.0.20"));
            // The device is read before saving, so CurrentDevice and the read-time services exist
            // to compare.
            await original.RereadDevice("demo", CancellationToken.None);

            var loaded = SaveAndLoad(original);

            Assert.Equal((original.Address, original.ModbusAddress, original.DeviceNumber, original.DeviceInnerName, original.ProtocolVersion),
                (loaded.Address, loaded.ModbusAddress, loaded.DeviceNumber, loaded.DeviceInnerName, loaded.ProtocolVersion));
            Assert.True(original.CurrentDevice.Equals(loaded.CurrentDevice));
            Assert.Equal(original.GetServices().Keys.OrderBy(k => k).ToArray(), loaded.GetServices().Keys.OrderBy(k => k).ToArray());
            // Each service that holds a communication must point to the loaded instance.
            Assert.All(loaded.GetServices().Values.OfType<ICommunicationRequiredService>(), service => Assert.Same(loaded, service.Communication));
            // The session password comes back as an empty string, not the "demo" used before
            // saving.
            Assert.Equal("", loaded.GetService<IPasswordService>().CurrentSessionPassword);

            // The loaded device's parameters still read the device.
            var setpoint = loaded.CurrentDevice.AllDeviceParameters.Single(p => p.Name == "Setpoint");
            var values = await loaded.ReadParametersValues(new[] { setpoint });
            Assert.Equal(original.CurrentDevice.AllDeviceParameters.Single(p => p.Name == "Setpoint").Value, values[setpoint]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadingRestoresTheCommonServicesButNotPasswordAndInfo(bool withoutServices)
        {
            // This communication never read a device. With or without the saved services field,
            // loading gives exactly these five services, sorted by name, without the password and
            // info services.
            var original = new StandInMxDeviceCommunication(Demo(withoutServices ? "127.0.0.22" : "127.0.0.21"), areServicesAvailable: false);

            var loaded = SaveAndLoad(original, withoutServices);

            Assert.Equal(new[] { nameof(ICalibrationService), nameof(IFirmwareAutoUpdateService), nameof(IFirmwareUpdateService),
                    nameof(IReadWriteService), nameof(IRebootService) },
                loaded.GetServices().Keys.OrderBy(k => k).ToArray());
        }
    }
}
