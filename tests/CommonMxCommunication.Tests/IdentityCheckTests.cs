// The identity check (MxDeviceCommunication.CheckIsOnline): is the device at the
// communication's address still the one read before?
using System.Threading.Tasks;
using ConfiguratorSide;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.CommunicationClasses;
using Xunit;

namespace CommonMxCommunication.Tests
{
    public class IdentityCheckTests
    {
        /// <summary>
        /// The factory number spans 16 registers, and each algorithm field spans 4; the tests write
        /// strings into them through SetString.
        /// </summary>
        private const ushort FactoryNumberRegister = 0xF084;
        private const ushort AlgorithmGroupRegister = 0xF060;
        private const ushort AlgorithmNumberRegister = 0xF064;
        private const ushort AlgorithmVersionRegister = 0xF068;

        /// <summary>
        /// One group holding one parameter, so Reconfigure's path Trees[0].Children[0].Children[0]
        /// reaches Speed.
        /// </summary>
        private const string Tree =
            "<folder name='Root' uid='0x100' access='rw'><folder name='Group' uid='0x200' access='rw'>" +
            "  <parameter name='Speed' uid='0x201' register='0x10' access='rw' value='5'/>" +
            "</folder></folder>";

        /// <summary>Reads the device as the one the communication stands for.</summary>
        private static async Task<StandInDevice> ReadAsCurrentAsync(StandInMxDeviceCommunication communication, string password)
        {
            // Setting CurrentDevice makes later CheckIsOnline calls compare against this reading.
            communication.CurrentDevice = await TestDevices.ReadAsync(communication, password);
            return communication.StandIn;
        }

        /// <summary>The device now answers with another factory number (16 registers).</summary>
        private static void Renumber(StandInDevice device, string factoryNumber) =>
            device.SetString(FactoryNumberRegister, 16, factoryNumber);

        /// <summary>The device's program now names its first parameter otherwise.</summary>
        private static void Reconfigure(StandInDevice device)
        {
            // The path assumes the tree has at least one folder with a child folder holding a
            // child; both trees used here have one.
            var parameter = device.Description.Trees[0].Children[0].Children[0];
            parameter.Names[device.Description.Language] = parameter + " (new)";
            device.RebuildProgram();
        }

        [Fact]
        public async Task CheckIsOnlineTellsTheSameDeviceFromAnotherAndFromNone()
        {
            var communication = TestDevices.Demo();
            var device = await ReadAsCurrentAsync(communication, "demo");

            // The order matters: first the untouched device, then a renumbered and reconfigured
            // one, then none at all.
            var same = await communication.CheckIsOnline();
            Renumber(device, "MXD-000999");
            Reconfigure(device);
            var other = await communication.CheckIsOnline();
            device.IsOffline = true;
            var none = await communication.CheckIsOnline();

            Assert.Equal(DeviceOnlineStatus.Identical, same);
            Assert.Equal(DeviceOnlineStatus.Different, other);
            Assert.Equal(DeviceOnlineStatus.NotFound, none);
        }

        [Fact]
        public async Task WithoutAnAlgorithmTheFactoryNumberOrElseTheConfigurationDecides()
        {
            var communication = TestDevices.Connect(Tree);
            var device = await ReadAsCurrentAsync(communication, TestDevices.Password);

            // Another number, the same configuration: the same device, whose number is taken over.
            Renumber(device, "T-2");
            // Only the number differs, so the configuration decides, and the communication takes
            // over T-2 as its DeviceNumber.
            var sameConfiguration = await communication.CheckIsOnline();
            var numberTaken = communication.DeviceNumber;
            // The same number: the same device, whatever its configuration.
            Reconfigure(device);
            // The configuration now differs, but the number matches the one taken over, so the
            // device is still identical.
            var sameNumber = await communication.CheckIsOnline();

            Assert.Equal(DeviceOnlineStatus.Identical, sameConfiguration);
            Assert.Equal("T-2", numberTaken);
            Assert.Equal(DeviceOnlineStatus.Identical, sameNumber);
        }

        [Theory]
        [InlineData(AlgorithmNumberRegister, "4")]
        [InlineData(AlgorithmVersionRegister, "1.3")]
        public async Task AnotherAlgorithmOnTheSameGroupDoesNotMatch(ushort register, string value)
        {
            var communication = TestDevices.ConnectWithAlgorithm(Tree);
            var device = await ReadAsCurrentAsync(communication, TestDevices.Password);
            // The number is changed first, so it cannot settle the check and the algorithm fields
            // decide.
            Renumber(device, "T-2");

            // An algorithm number of "4" or a version of "1.3" on the same group gives
            // AlgorithmDoesNotMatch.
            device.SetString(register, 4, value);

            Assert.Equal(DeviceOnlineStatus.AlgorithmDoesNotMatch, await communication.CheckIsOnline());
        }

        [Fact]
        public async Task WithAnAlgorithmTheGroupAndVersionMustFitBeforeTheConfigurationDecides()
        {
            var communication = TestDevices.ConnectWithAlgorithm(Tree);
            var device = await ReadAsCurrentAsync(communication, TestDevices.Password);
            Renumber(device, "T-2");

            // The number differs but the algorithm and configuration match, so the device counts
            // as identical.
            var sameAlgorithm = await communication.CheckIsOnline();
            Renumber(device, "T-3");
            Reconfigure(device);
            // A new number together with a changed configuration makes the device different.
            var otherConfiguration = await communication.CheckIsOnline();
            device.SetString(AlgorithmVersionRegister, 4, "0.0");
            // Algorithm version "0.0" makes CheckIsOnline report the device as not found.
            var noAlgorithmVersion = await communication.CheckIsOnline();
            device.SetString(AlgorithmVersionRegister, 4, "1.2");
            device.SetString(AlgorithmGroupRegister, 4, "13");
            // A group of "13" also makes it report not found, even with version "1.2" written.
            var otherGroup = await communication.CheckIsOnline();

            Assert.Equal(DeviceOnlineStatus.Identical, sameAlgorithm);
            Assert.Equal(DeviceOnlineStatus.Different, otherConfiguration);
            Assert.Equal(DeviceOnlineStatus.NotFound, noAlgorithmVersion);
            Assert.Equal(DeviceOnlineStatus.NotFound, otherGroup);
        }
    }
}
