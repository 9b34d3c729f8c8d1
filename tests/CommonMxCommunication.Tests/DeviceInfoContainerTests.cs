using System.Linq;
using CommonMxCommunication.Services;
using ConfiguratorSide.DeviceStandIn;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // Job 21: the device info container, read from the default values of the info and SNMP nodes
    // of a decoded program.
    public class DeviceInfoContainerTests
    {
        private const string EmailNode =
            "<parameter name='E-mail' uid='0x14A100' type='string' size='32' default='support@example.com'/>";

        // The series name is a byte stream flagged as text (display 4).
        private const string Trees =
            "<folder name='Device' uid='0x100'>" +
            "  <folder name='Info' uid='0x149E00'>" +
            "    <parameter name='Module' uid='0x149F00' type='string' size='16' default='MX210-311'/>" +
            "    <parameter name='Organization' uid='0x14A000' type='string' size='32' default='Example Controls'/>" +
            EmailNode +
            "    <parameter name='Series' uid='0x14A200' type='stream' size='8' display='4' default='4D58323030000000'/>" +
            "    <parameter name='Device' uid='0x14A300' type='string' size='16' default='MX210'/>" +
            "  </folder>" +
            "  <folder name='SNMP' uid='0x125D00'>" +
            "    <parameter name='Enterprise' uid='0x125E00' type='unsigned' size='4' default='54321'/>" +
            "    <parameter name='Series OID' uid='0x125F00' type='unsigned' size='2' default='210'/>" +
            "    <parameter name='Device OID' uid='0x126000' type='unsigned' size='2' default='311'/>" +
            "  </folder>" +
            "</folder>";

        private static DeviceInfoContainer GetInfo(string trees)
        {
            var nodes = TestDevices.Decode(StandInDevice.Parse(TestDevices.Describe(trees))).AllNodesFlatten.ToList();
            return new DeviceInfoContainerService(nodes.Single(n => n.UID == 0x149E00), nodes.Single(n => n.UID == 0x125D00)).GetInfo();
        }

        [Fact]
        public void InfoIsTakenFromTheDefaultValuesOfTheNodes()
        {
            var info = GetInfo(Trees);

            Assert.Equal(new[] { "MX210-311", "Example Controls", "support@example.com", "MX200", "MX210" },
                new[] { info.ModuleName, info.OrganizationName, info.OrganizationEmail, info.DeviceSeriesName, info.DeviceName });
            Assert.Equal(new ulong[] { 54321, 210, 311 }, new[] { info.EnterprisesCompanyNum, info.DeviceSeriesNum, info.DeviceTypeNum });
        }

        [Fact]
        public void MissingTextNodeGivesNull()
        {
            var info = GetInfo(Trees.Replace(EmailNode, ""));

            Assert.Null(info.OrganizationEmail);
            Assert.Equal("Example Controls", info.OrganizationName);
        }
    }
}
