// Decoding a stored device program (DeviceSerializer.ReadConfiguration).
using System.Collections.Generic;
using System.Linq;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Helpers;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.DeviceInfoClasses;
using Xunit;

namespace CommonMxCommunication.Tests
{
    /// <summary>
    /// Both tests start from the same description: a root with one folder holding one fixed-point
    /// parameter, and a second top-level tree beside it.
    /// </summary>
    public class DeviceSerializerTests
    {
        /// <summary>
        /// Inputs carries kind 0x0020, and Hidden tree sits beside Root, to check both the decoded
        /// tree and the flat node list.
        /// </summary>
        private const string Trees =
            "<folder name='Root' uid='0x100'>" +
            "  <folder name='Inputs' kind='0x0020' uid='0x200'>" +
            "    <parameter name='Level' uid='0x201' type='fixpoint' size='4' register='0x10' point='2'/>" +
            "  </folder>" +
            "</folder>" +
            "<folder name='Hidden tree' uid='0x900'/>";

        [Fact]
        public void DecodesABuiltProgramIntoItsNodeTree()
        {
            var device = StandInDevice.Parse(TestDevices.Describe(Trees));

            var mxDevice = TestDevices.Decode(device);

            // Only the first tree becomes ConfigurationTree, and Hidden tree shows up only in
            // AllNodesFlatten.
            var inputs = mxDevice.ConfigurationTree.Children.Single();
            var level = inputs.Children.Single();
            Assert.Equal(new[] { "Root", "Inputs" }, new[] { mxDevice.ConfigurationTree.Name, inputs.Name });
            Assert.True(inputs.IsFolder);
            Assert.Equal(0x0020, inputs.Property.FullValue);
            Assert.Equal(new object[] { "Level", 0x201, ValueTypes.FixPointFloat, (ushort)4, false },
                new object[] { level.Name, level.UID, level.Property.ValueType, level.Property.ValueSize, level.IsFolder });
            // The register 0x10 is kept in the InitData modificator as two bytes, low byte first.
            Assert.Equal(new byte[] { 0x10, 0 }, level.Modificators.Single(m => m.Header == (int)ModificatorHeader.InitData).Value);
            // The flat list goes depth first through Root, then takes the second tree.
            Assert.Equal(new[] { 0x100, 0x200, 0x201, 0x900 }, mxDevice.AllNodesFlatten.Select(node => node.UID));
        }

        [Fact]
        public void ADamagedProgramThrowsTreeConstructingException()
        {
            // The plain program is built directly so a byte can be damaged before encryption. The
            // cipher still decrypts, and the inverted last byte makes the reading of the decoded
            // program fail.
            var plain = ProgramBuilder.BuildPlain(DeviceDescription.Parse(TestDevices.Describe(Trees)));
            plain[plain.Length - 1] ^= 0xFF;
            var serializer = new DeviceSerializer(CryptoHelper.Encrypt(plain, TestDevices.Password), "Test device", "4.1",
                new List<AdditionalStatus>());

            Assert.Throws<TreeConstructingException>(() => serializer.ReadConfiguration(TestDevices.Password));
        }
    }
}
