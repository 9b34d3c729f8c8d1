/*
 * Tests the device info service offered by a communication after a read. Each test builds a device
 * tree, reads it through TestDevices and asks the communication for IDeviceInfoContainerService,
 * whose values come from the default values of the Info folder's text parameters and the SNMP
 * folder's three numbers. Cutting parts out of the tree shows that a missing text node gives null.
 * Missing nodes, or missing SNMP numbers, leave no service while the device is still read, and
 * only the second case adds a warning status.
 */
using System.Linq;
using System.Threading.Tasks;
using CommonMxCommunication.Services;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.ProjectClasses;
using Xunit;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;

namespace CommonMxCommunication.Tests
{
    // The device info container, offered by the communication after a read and filled
    // from the default values of the info and SNMP nodes of the device's program.
    public class DeviceInfoContainerTests
    {
        /// <summary>
        /// Kept apart so a test can cut it out of the tree with Replace.
        /// </summary>
        private const string EmailNode =
            "<parameter name='E-mail' uid='0x14A100' type='string' size='32' default='support@example.com'/>";

        /// <summary>
        /// The three SNMP numbers, also kept apart for removal. The enterprise number takes four
        /// bytes, and the series and device numbers take two each.
        /// </summary>
        private const string SnmpNumbers =
            "    <parameter name='Enterprise' uid='0x125E00' type='unsigned' size='4' default='54321'/>" +
            "    <parameter name='Series OID' uid='0x125F00' type='unsigned' size='2' default='210'/>" +
            "    <parameter name='Device OID' uid='0x126000' type='unsigned' size='2' default='311'/>";

        /// <summary>
        /// A plain parameter outside the info folders. It shows that the device is read whether or
        /// not the service is created.
        /// </summary>
        private const string Label = "<parameter name='Label' uid='0x200' type='string' size='16' default='Boiler'/>";

        // The series name is a byte stream flagged as text (display 4).
        private const string Trees =
            "<folder name='Device' uid='0x100'>" + Label +
            "  <folder name='Info' uid='0x149E00'>" +
            "    <parameter name='Module' uid='0x149F00' type='string' size='16' default='MX210-311'/>" +
            "    <parameter name='Organization' uid='0x14A000' type='string' size='32' default='Example Controls'/>" +
            EmailNode +
            "    <parameter name='Series' uid='0x14A200' type='stream' size='8' display='4' default='4D58323030000000'/>" +
            "    <parameter name='Device' uid='0x14A300' type='string' size='16' default='MX210'/>" +
            "  </folder>" +
            "  <folder name='SNMP' uid='0x125D00'>" + SnmpNumbers + "</folder>" +
            "</folder>";

        /// <summary>
        /// Returns the read device together with the service. The service is null when none was
        /// created, which the last test relies on.
        /// </summary>
        private static async Task<(Device Device, IDeviceInfoContainerService Service)> ReadAsync(string trees)
        {
            var communication = TestDevices.Connect(trees);
            var device = await TestDevices.ReadAsync(communication, TestDevices.Password);
            return (device, communication.GetService<IDeviceInfoContainerService>());
        }

        [Fact]
        public async Task TheCommunicationOffersTheInfoOfTheDeviceNodes()
        {
            var info = (await ReadAsync(Trees)).Service.GetInfo();

            // The Series stream, flagged as text with display 4, comes out as a string rather than
            // as bytes.
            Assert.Equal(new[] { "MX210-311", "Example Controls", "support@example.com", "MX200", "MX210" },
                new[] { info.ModuleName, info.OrganizationName, info.OrganizationEmail, info.DeviceSeriesName, info.DeviceName });
            // Taken from the unsigned defaults, in the order enterprise, series, device type.
            Assert.Equal(new ulong[] { 54321, 210, 311 }, new[] { info.EnterprisesCompanyNum, info.DeviceSeriesNum, info.DeviceTypeNum });
        }

        [Fact]
        public async Task AMissingTextNodeGivesNull()
        {
            // Only the e-mail node is cut, and the other info fields keep their values.
            var info = (await ReadAsync(Trees.Replace(EmailNode, ""))).Service.GetInfo();

            Assert.Null(info.OrganizationEmail);
            Assert.Equal("Example Controls", info.OrganizationName);
        }

        [Fact]
        public async Task WithoutTheNodesOrTheSnmpNumbersNoServiceIsOfferedAndTheDeviceIsRead()
        {
            // A tree with Label alone has no info nodes at all.
            var withoutNodes = await ReadAsync("<folder name='Device' uid='0x100'>" + Label + "</folder>");
            var withoutNumbers = await ReadAsync(Trees.Replace(SnmpNumbers, ""));

            Assert.Null(withoutNodes.Service);
            // Lacking every info node is not reported as an error, while lacking only the SNMP
            // numbers adds a Warning status with ServiceCreationError.
            Assert.DoesNotContain(withoutNodes.Device.Statuses, status => status.Message == Resources.ServiceCreationError);
            Assert.Null(withoutNumbers.Service);
            Assert.Contains(withoutNumbers.Device.Statuses, status => status.ErrorLevel == ErrorLevel.Warning
                && status.Message == Resources.ServiceCreationError);
            // In both cases the device's own parameter is read, so the missing service does not
            // stop the read.
            Assert.All(new[] { withoutNodes.Device, withoutNumbers.Device },
                device => Assert.Equal("Boiler", device.AllDeviceParameters.Single(parameter => parameter.Name == "Label").Value));
        }
    }
}
