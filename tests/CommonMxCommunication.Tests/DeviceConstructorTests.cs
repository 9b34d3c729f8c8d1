// Building the configurator's Device (DeviceConstructor.ConstructDevice, its checks and
// ReadParametersValue).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using ConfiguratorSide.DeviceStandIn;
using Xunit;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;

namespace CommonMxCommunication.Tests
{
    /// <summary>
    /// Both tests decode the program of a connected device with TestDevices.Decode. They then pass
    /// the node tree, the communication and the password to DeviceConstructor.ConstructDevice.
    /// </summary>
    public class DeviceConstructorTests
    {
        [Fact]
        public async Task AccessRightsNamesAndValuesFollowTheModificators()
        {
            // The parameters cover the access cases: explicit rw and ro, modificator 0x0C, no
            // access attribute, no register, write-only, and names given per language. The Closed
            // folder has no access attribute.
            var communication = TestDevices.Connect(
                "<folder name='Root' uid='0x100' access='rw'>" +
                "  <folder name='Open' uid='0x200' access='rw'>" +
                "    <parameter name='Speed' uid='0x201' register='0x10' access='rw' value='7'/>" +
                "    <parameter name='Hours' uid='0x202' register='0x11' access='ro'/>" +
                "    <parameter name='Level' uid='0x203' register='0x12'><modificator header='0x0C' value='01'/></parameter>" +
                "    <parameter name='Spare' uid='0x204' register='0x13'/>" +
                "    <parameter name='Note' uid='0x205'/>" +
                "    <parameter name='Key' uid='0x206' register='0x14' writeOnly='true'/>" +
                "    <parameter uid='0x207' register='0x15'><name lang='en'>Pump</name><name lang='ru'>Насос</name></parameter>" +
                "  </folder>" +
                "  <folder name='Closed' uid='0x300'><parameter name='X' uid='0x301' register='0x20'/></folder>" +
                "</folder>");
            var mxDevice = TestDevices.Decode(communication.StandIn);

            var device = new DeviceConstructor().ConstructDevice(mxDevice, communication, new List<AdditionalStatus>(), TestDevices.Password);
            // ReadParametersValue fills the parameter values through the communication's Modbus
            // master at its address, and reports true when it has read them.
            var read = await DeviceConstructor.ReadParametersValue(device.AllDeviceParameters, await communication.GetModbusMaster(), communication.ModbusAddress);

            var open = device.RootParameterCatalogue.SubCatalogues[0];
            // A folder without an access attribute comes out Disabled, as Closed shows.
            Assert.Equal(new[] { AccessRights.ReadWrite, AccessRights.Disabled }, device.RootParameterCatalogue.SubCatalogues.Select(c => c.AccessRights).ToArray());
            Assert.Equal(new[] { "Speed", "Hours", "Level", "Spare", "Note", "Key", "Насос" }, open.Parameters.Select(p => p.Name));
            // In order: rw gives ReadWrite. Ro, modificator 0x0C with value 01, a missing register
            // and write-only give ReadOnly. A register without an access attribute, as on Spare
            // and Pump, gives Disabled.
            Assert.Equal(new[] { AccessRights.ReadWrite, AccessRights.ReadOnly, AccessRights.ReadOnly, AccessRights.Disabled,
                AccessRights.ReadOnly, AccessRights.ReadOnly, AccessRights.Disabled }, open.Parameters.Select(p => p.AccessRights).ToArray());
            Assert.True(read);
            // Speed's 7 is the value read from register 0x10.
            Assert.Equal(7ul, open.Parameters[0].Value);
        }

        [Fact]
        public void ADuplicateUidAndOverlappingRegistersAreLogged()
        {
            // Both parameters share UID 0x101, and Inside's register 0x21 lies within the span
            // that Wide's size 4 covers from 0x20.
            var communication = TestDevices.Connect(
                "<folder name='Root' uid='0x100'>" +
                "  <parameter name='Wide' uid='0x101' size='4' register='0x20'/>" +
                "  <parameter name='Inside' uid='0x101' register='0x21'/>" +
                "</folder>");
            var mxDevice = TestDevices.Decode(communication.StandIn);

            // CaptureLog collects the log lines written while ConstructDevice runs.
            var log = TestDevices.CaptureLog(() =>
                new DeviceConstructor().ConstructDevice(mxDevice, communication, new List<AdditionalStatus>(), TestDevices.Password));

            // The messages are formatted from the localized resources with the repeated UID and
            // with Wide's first register 0x20.
            Assert.Contains(log, line => line.Contains(string.Format(Resources.ConfigurationProtocol_DuplicateParametersFound, 0x101)));
            Assert.Contains(log, line => line.Contains(string.Format(Resources.ConfigurationProtocol_OverlappingRegistersFound, 0x20)));
        }
    }
}
