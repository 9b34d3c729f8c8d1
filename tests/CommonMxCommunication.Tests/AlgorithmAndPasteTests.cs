// The algorithm parameters of a read device taken into its communication
// (UpdateAlgorithmParametersService.Update), and pasting parameter values from the
// configurator's clipboard into a device (DevicePasteHelper.PasteFromClipboard).
using System.Linq;
using System.Threading.Tasks;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.InfrastructureLayer.Details.Services;
using Configurer.CommonObjects.ProjectClasses;
using Xunit;

namespace CommonMxCommunication.Tests
{
    public class AlgorithmAndPasteTests
    {
        /// <summary>
        /// Four read-only string parameters in an Algorithm folder. Update is expected to copy them
        /// into the communication in the order name, group, number, version, as AlgorithmOf lists
        /// them.
        /// </summary>
        private const string AlgorithmFolder =
            "<folder name='Root' uid='0x100' access='rw'><folder name='Algorithm' uid='0x2D0000' access='ro'>" +
            "  <parameter name='Name' uid='0x2D4200' type='string' size='16' register='0x40' access='ro' value='Heating'/>" +
            "  <parameter name='Group' uid='0x2D5C00' type='string' size='8' register='0x48' access='ro' value='21'/>" +
            "  <parameter name='Number' uid='0x2D4300' type='string' size='8' register='0x4C' access='ro' value='7'/>" +
            "  <parameter name='Version' uid='0x2D4400' type='string' size='8' register='0x50' access='ro' value='2.5'/>" +
            "</folder></folder>";

        /// <summary>
        /// Gathers the four algorithm properties in the same order as the assertions, so a whole
        /// state compares in one Assert.Equal.
        /// </summary>
        private static string[] AlgorithmOf(Communications.MxDeviceCommunication communication) =>
            new[] { communication.AlgorithmName, communication.AlgorithmGroup, communication.AlgorithmNumber, communication.Version };

        [Fact]
        public async Task UpdateTakesTheAlgorithmParametersIntoTheCommunication()
        {
            var communication = TestDevices.Connect(AlgorithmFolder);
            var device = await TestDevices.ReadAsync(communication, TestDevices.Password);

            new UpdateAlgorithmParametersService().Update(communication, device.AllDeviceParameters);

            Assert.Equal(new[] { "Heating", "21", "7", "2.5" }, AlgorithmOf(communication));
        }

        [Fact]
        public async Task MissingAlgorithmParametersClearAllButTheVersion()
        {
            // ConnectWithAlgorithm gives the communication algorithm values before the read. The
            // tree has no Algorithm folder, so Update finds none of the four parameters.
            var communication = TestDevices.ConnectWithAlgorithm(
                "<folder name='Root' uid='0x100' access='rw'><parameter name='Speed' uid='0x101' register='0x10' access='rw'/></folder>");
            var device = await TestDevices.ReadAsync(communication, TestDevices.Password);
            // Taken before Update, so the test can show which values were set beforehand.
            var read = AlgorithmOf(communication);

            new UpdateAlgorithmParametersService().Update(communication, device.AllDeviceParameters);

            // Skip(1) leaves out the name, so only group, number and version are checked as set
            // before the update.
            Assert.Equal(new[] { "12", "3", "1.2" }, read.Skip(1));
            // After Update the three missing parameters give empty text, while Version keeps its
            // 1.2.
            Assert.Equal(new[] { "", "", "", "1.2" }, AlgorithmOf(communication));
        }

        [Fact]
        public async Task PasteTakesTheCopiedValuesThatTheParametersAccept()
        {
            var communication = TestDevices.Connect(
                "<folder name='Root' uid='0x100' access='rw'><folder name='Group' uid='0x200' access='rw'>" +
                "  <parameter name='Speed' uid='0x201' register='0x10' access='rw' value='5' min='0' max='100'/>" +
                "  <parameter name='Hours' uid='0x202' register='0x11' access='ro' value='1'/>" +
                "  <parameter name='Level' uid='0x203' register='0x12' access='rw' value='1' min='0' max='10'/>" +
                "</folder></folder>");
            // Two reads of the same communication. The first list becomes the clipboard content,
            // and the second is the device that is pasted into and checked.
            var copied = (await TestDevices.ReadAsync(communication, TestDevices.Password)).AllDeviceParameters;
            var device = await TestDevices.ReadAsync(communication, TestDevices.Password);
            (copied[0].Value, copied[1].Value) = (42ul, 7ul);
            // Beyond what Level accepts (its validator checks 0..10 on paste).
            copied[2].Value = 50ul;
            var clipboard = new Clipboard();
            var helper = new DevicePasteHelper(clipboard);

            // Three pastes in order: from an empty clipboard, from a copy that lacks Speed, then
            // from the full copy. Only the last one returns true.
            var pastedFromEmpty = helper.PasteFromClipboard(device, false);
            clipboard.Copy(copied.Skip(1));
            var pastedRefused = helper.PasteFromClipboard(device, false);
            clipboard.Copy(copied);
            var pasted = helper.PasteFromClipboard(device, false);

            Assert.False(pastedFromEmpty);
            Assert.False(pastedRefused);
            Assert.True(pasted);
            // Of the full copy only Speed's 42 is taken. Hours is read-only, so its 7 is dropped,
            // and Level's 50 fails its 0..10 check, so both keep 1.
            Assert.Equal(new object[] { 42ul, 1ul, 1ul }, device.AllDeviceParameters.Select(parameter => parameter.Value).ToArray());
            // IsChanged is set only on the parameter whose value was pasted.
            Assert.Equal(new[] { true, false, false }, device.AllDeviceParameters.Select(parameter => parameter.IsChanged).ToArray());
        }
    }
}
