// The protocol information and the Modbus map (ProtocolInfoService.ProtocolInformation and
// CreateCommunicationTable), as the communication offers them after a device was read.
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Configurer.CommonObjects.Services;
using Xunit;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;

namespace CommonMxCommunication.Tests
{
    /// <summary>
    /// Checks ProtocolInformation and the Modbus map table that CreateCommunicationTable builds
    /// from a read device's parameters.
    /// </summary>
    public class ProtocolInfoTests
    {
        /// <summary>
        /// Both tests expect these two rows: byte order big-endian, then word order little-endian.
        /// </summary>
        private static readonly Tuple<string, string>[] ByteAndWordOrder =
        {
            Tuple.Create(Resources.ProtocolByteOrderTitle, Resources.ProtocolBigEndianByteOrder),
            Tuple.Create(Resources.ProtocolWordOrderTitle, Resources.ProtocolLittleEndianWordOrder)
        };

        /// <summary>
        /// Returns the cells of the one row whose Parameter column equals the name. Single throws
        /// if there is no such row or more than one.
        /// </summary>
        private static object[] Row(DataTable table, string parameter) =>
            table.Rows.Cast<DataRow>().Single(row => (string)row[Resources.Parameter] == parameter).ItemArray;

        [Fact]
        public async Task TheModbusMapHasARowForEachParameterWithARegister()
        {
            var communication = TestDevices.Demo();
            var device = await TestDevices.ReadAsync(communication, "demo");
            var service = communication.GetService<IProtocolInfoService>();

            var table = service.CreateCommunicationTable(device.AllDeviceParameters);

            // With the demo device the Protocol row, naming Modbus TCP, comes first and the two
            // order rows follow it.
            Assert.Equal(new[] { Tuple.Create(Resources.Protocol, Resources.ModbusTcp) }.Concat(ByteAndWordOrder), service.ProtocolInformation);
            // There is one row per description node that is not a folder and has a register, in
            // description order, compared through each node's ToString.
            Assert.Equal(communication.StandIn.Description.AllNodes.Where(node => !node.IsFolder && node.Register != null).Select(node => node.ToString()),
                table.Rows.Cast<DataRow>().Select(row => (string)row[Resources.Parameter]));
            // Register 266 also appears in hex as 0x010A. The 16-bit fix-point takes one register,
            // while the 32-bit float below takes two. Temperature has "-" in the column where
            // Setpoint has "16".
            Assert.Equal(new object[] { "Setpoint", "Settings", (ushort)266, "0x010A", (ushort)1, "3", "16", Resources.ConfigurationProtocol_FixPointValueType + " 16" },
                Row(table, "Setpoint"));
            Assert.Equal(new object[] { "Temperature", "Measurements", (ushort)512, "0x0200", (ushort)2, "3", "-", Resources.ConfigurationProtocol_FloatValueType + " 32" },
                Row(table, "Temperature"));
        }

        [Fact]
        public async Task AParameterWithoutARegisterHasNoRowAndADisabledOneNoFunction()
        {
            // The device has only one protocol container. Spare has a register but is disabled,
            // and Note has no register.
            var communication = TestDevices.Connect(
                "<container id='0x0190'/>" +
                "<folder name='Root' uid='0x100' access='rw'><folder name='Group' uid='0x200' access='rw'>" +
                "  <parameter name='Spare' uid='0x201' register='0x10' access='disabled'/>" +
                "  <parameter name='Note' uid='0x202'/>" +
                "</folder></folder>");
            var device = await TestDevices.ReadAsync(communication, TestDevices.Password);
            var service = communication.GetService<IProtocolInfoService>();

            var table = service.CreateCommunicationTable(device.AllDeviceParameters);

            // Modbus TCP is named only when the device has both protocol containers.
            Assert.Equal(ByteAndWordOrder, service.ProtocolInformation);
            // Assert.Single also proves that Note got no row. Spare, with no type given, shows as
            // unsigned 16, and both of its function columns are "-" because it is disabled.
            Assert.Equal(new object[] { "Spare", "Group", (ushort)16, "0x0010", (ushort)1, "-", "-", Resources.ConfigurationProtocol_UnsignedValueType + " 16" },
                Assert.Single(table.Rows.Cast<DataRow>()).ItemArray);
        }
    }
}
