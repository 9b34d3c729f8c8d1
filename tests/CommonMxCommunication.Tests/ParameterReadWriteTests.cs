// Reading, updating and writing parameters through the communication (UpdateParameters,
// WriteParameters and ReadParametersValues of MxDeviceCommunication).
using System.Linq;
using System.Threading.Tasks;
using ConfiguratorSide;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Xunit;
using Base = Jalmenex.Configurer.Brand.Properties.Resources;
using Local = Jalmenex.Configurer.Localization.Properties.Resources;

namespace CommonMxCommunication.Tests
{
    /// <summary>
    /// Tests UpdateParameters, which reads into the parameters and reports a status;
    /// ReadParametersValues, which returns a dictionary of values; and WriteParameters. Both
    /// success and each kind of failure are covered.
    /// </summary>
    public class ParameterReadWriteTests
    {
        /// <summary>Three read-write parameters A, B, C (0..100) in registers 0x10, 0x11, 0x12.</summary>
        private const string ThreeParameters =
            "<folder name='Root' uid='0x100' access='rw'><folder name='Group' uid='0x200' access='rw'>" +
            "  <parameter name='A' uid='0x201' register='0x10' access='rw' value='1' min='0' max='100'/>" +
            "  <parameter name='B' uid='0x202' register='0x11' access='rw' value='2' min='0' max='100'/>" +
            "  <parameter name='C' uid='0x203' register='0x12' access='rw' value='3' min='0' max='100'/>" +
            "</folder></folder>";

        /// <summary>
        /// The tests index the result as A, B, C, so they rely on AllDeviceParameters listing the
        /// three parameters in description order.
        /// </summary>
        private static async Task<(StandInMxDeviceCommunication communication, Parameter[] parameters)> ReadThreeAsync()
        {
            var communication = TestDevices.Connect(ThreeParameters);
            var device = await TestDevices.ReadAsync(communication, TestDevices.Password);
            return (communication, device.AllDeviceParameters.ToArray());
        }

        [Fact]
        public async Task AWrittenValueLandsInTheRegistersAndReadsBack()
        {
            var communication = TestDevices.Demo();
            var device = await TestDevices.ReadAsync(communication, "demo");
            // In the demo device this parameter sits in register 0x0100, as the register asserts
            // below show.
            var address = device.AllDeviceParameters.Single(parameter => parameter.Name == "Modbus address");
            address.Value = 7ul;

            var written = await communication.WriteParameters(new[] { address });
            // The register is captured right after the write and before the next line overwrites
            // it, to prove that 7 reached the device.
            var register = communication.StandIn.Registers[0x0100];
            // The device now holds 12, which differs from the 7 just written. Both reads below
            // must therefore take the value from the device, and UpdateParameters must store 12 in
            // the parameter.
            communication.StandIn.Registers[0x0100] = 12;
            var values = await communication.ReadParametersValues(new[] { address });
            var updated = await communication.UpdateParameters(new[] { address });

            Assert.Equal(ReadWriteStatus.SuccessStatus, written.Status);
            // A successful write clears IsChanged, which setting Value had raised.
            Assert.False(address.IsChanged);
            Assert.Equal(7, register);
            Assert.Equal(12ul, values[address]);
            Assert.Equal(ReadWriteStatus.SuccessStatus, updated.Status);
            Assert.Equal(new[] { address }, updated.Successful);
            Assert.Equal(12ul, address.Value);
        }

        [Fact]
        public async Task AReadIsPartialOrFailedByWhatWasReadOutOfRangeOrNotAtAll()
        {
            var (communication, parameters) = await ReadThreeAsync();
            var (a, b, c) = (parameters[0], parameters[1], parameters[2]);
            communication.StandIn.Registers[0x10] = 200;
            communication.StandIn.Registers.Remove(0x12);

            // Each failure kind is tried mixed with a good read of B, which gives
            // ReadPartialStatus, and alone, which gives ReadFailedStatus.
            var outOfRangeAndRead = await communication.UpdateParameters(new[] { a, b });
            var outOfRangeOnly = await communication.UpdateParameters(new[] { a });
            var refusedAndRead = await communication.UpdateParameters(new[] { c, b });
            var refusedOnly = await communication.UpdateParameters(new[] { c });
            // C comes first, so the test also shows that a refused register does not stop the
            // reads after it.
            var values = await communication.ReadParametersValues(new[] { c, a, b });

            Assert.Equal(ReadWriteStatus.ReadPartialStatus, outOfRangeAndRead.Status);
            Assert.Equal(new[] { b }, outOfRangeAndRead.Successful);
            // An out-of-range value goes to FailedOutOfRange, not Failed, and gives its own
            // message.
            Assert.Equal(new[] { a }, outOfRangeAndRead.FailedOutOfRange);
            Assert.Empty(outOfRangeAndRead.Failed);
            Assert.Equal(Local.ReadParamsOutOfRangeError, outOfRangeAndRead.Message);
            Assert.Equal(ReadWriteStatus.ReadFailedStatus, outOfRangeOnly.Status);
            Assert.Equal(new[] { a }, outOfRangeOnly.FailedOutOfRange);
            Assert.Equal(ReadWriteStatus.ReadPartialStatus, refusedAndRead.Status);
            Assert.Equal(new[] { c }, refusedAndRead.Failed);
            // A refused register gives ReadUnknownError, formatted with two brand texts.
            Assert.Equal(string.Format(Local.ReadUnknownError, Base.AppTitleMessage, Base.AppTitleMessageLowecase), refusedAndRead.Message);
            Assert.Equal(ReadWriteStatus.ReadFailedStatus, refusedOnly.Status);
            // A value that cannot be read is left out; the others are still read.
            Assert.Equal(new object[] { 200ul, 2ul }, new[] { a, b }.Select(parameter => values[parameter]).ToArray());
            Assert.False(values.ContainsKey(c));
        }

        [Fact]
        public async Task ADeviceThatStopsAnsweringFailsEveryParameterNotRead()
        {
            var (communication, parameters) = await ReadThreeAsync();
            var (a, b, c) = (parameters[0], parameters[1], parameters[2]);
            var device = communication.StandIn;
            device.Registers[0x10] = 200;
            device.RegistersRead = (start, count) => device.IsOffline |= start == 0x11;

            var result = await communication.UpdateParameters(new[] { a, b, c });

            Assert.Equal(ReadWriteStatus.ReadPartialStatus, result.Status);
            Assert.Equal(new[] { b }, result.Successful);
            // A is listed in both Failed and FailedOutOfRange; C, which was never read, is listed
            // only in Failed.
            Assert.Equal(new[] { a, c }, result.Failed);
            Assert.Equal(new[] { a }, result.FailedOutOfRange);
            // The disconnect message is chosen even though an out-of-range failure happened too.
            Assert.Equal(string.Format(Local.ReadParamsDisconnectError, Base.AppTitleMessage), result.Message);
        }

        [Fact]
        public async Task AWriteStopsAtADisconnectAndKeepsTheUnwrittenChanges()
        {
            var (communication, parameters) = await ReadThreeAsync();
            var (a, b, c) = (parameters[0], parameters[1], parameters[2]);
            var device = communication.StandIn;
            (a.Value, b.Value, c.Value) = (10ul, 20ul, 30ul);
            // The device goes offline after the write to 0x10 is served, so A is written while B
            // and C are not.
            device.RegistersWritten = (start, values) => device.IsOffline |= start == 0x10;

            var result = await communication.WriteParameters(new[] { a, b, c });

            // A partial write also reports ReadPartialStatus; writes use the same status values as
            // reads.
            Assert.Equal(ReadWriteStatus.ReadPartialStatus, result.Status);
            Assert.Equal(new[] { a }, result.Successful);
            Assert.Equal(new[] { b, c }, result.Failed);
            Assert.Equal(string.Format(Local.WriteParamsDisconnectError, Base.AppTitleMessage), result.Message);
            // IsChanged is cleared only for the written parameter. The registers of B and C keep
            // their initial values 2 and 3.
            Assert.Equal(new[] { false, true, true }, new[] { a, b, c }.Select(parameter => parameter.IsChanged).ToArray());
            Assert.Equal(new ushort[] { 10, 2, 3 }, new ushort[] { device.Registers[0x10], device.Registers[0x11], device.Registers[0x12] });
        }

        [Fact]
        public async Task AWriteTheDeviceRefusesFailsOnlyThatParameter()
        {
            var (communication, parameters) = await ReadThreeAsync();
            var (a, b) = (parameters[0], parameters[1]);
            communication.StandIn.Registers.Remove(0x10);
            (a.Value, b.Value) = (10ul, 20ul);

            var refusedAndWritten = await communication.WriteParameters(new[] { a, b });
            var refusedOnly = await communication.WriteParameters(new[] { a });

            Assert.Equal(ReadWriteStatus.ReadPartialStatus, refusedAndWritten.Status);
            Assert.Equal(new[] { b }, refusedAndWritten.Successful);
            Assert.Equal(new[] { a }, refusedAndWritten.Failed);
            // The refused write's message is WriteUnknownError, formatted with one brand text,
            // where ReadUnknownError takes two.
            Assert.Equal(string.Format(Local.WriteUnknownError, Base.AppTitleMessage), refusedAndWritten.Message);
            Assert.Equal((ushort)20, communication.StandIn.Registers[0x11]);
            Assert.True(a.IsChanged);
            // A refused write alone gives ReadFailedStatus.
            Assert.Equal(ReadWriteStatus.ReadFailedStatus, refusedOnly.Status);
        }
    }
}
