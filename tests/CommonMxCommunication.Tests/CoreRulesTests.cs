// Rules the whole library rests on: the device cipher, the CRC, the converters' byte rules and the
// readers' version rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CommonMxCommunication.Converters;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Factories;
using CommonMxCommunication.Helpers;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.DeviceInfoClasses;
using Xunit;
using EnumValue = Configurer.CommonObjects.ValueTypes.EnumValue;
using FixPoint = Configurer.CommonObjects.ValueTypes.FixPoint;

namespace CommonMxCommunication.Tests
{
    public class CoreRulesTests
    {
        [Fact]
        public void CipherRoundTripsAndRefusesAnotherPassword()
        {
            var plain = Encoding.ASCII.GetBytes("status;1;2");

            var cipher = CryptoHelper.Encrypt(plain, "secret");

            Assert.Equal(0, cipher.Length % 8);
            Assert.Equal(plain, CryptoHelper.Decrypt(cipher, "secret"));
            Assert.Throws<CryptographicException>(() => CryptoHelper.Decrypt(cipher, "other"));

            // An empty password takes DES's all-zero key, a weak key.
            var withoutPassword = CryptoHelper.Encrypt(plain, "");
            Assert.Equal(plain, CryptoHelper.Decrypt(withoutPassword, null));
            Assert.Throws<CryptographicException>(() => CryptoHelper.Decrypt(withoutPassword, "secret"));
        }

        [Fact]
        public void CrcIsTheCommonCrc32()
        {
            Assert.Equal(0xCBF43926u, CrcGenerator.Compute(0xEDB88320u, uint.MaxValue, Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void ConvertersFollowTheDeviceByteRules()
        {
            var signed = new SignedModbusConverter(2);
            Assert.Equal(-2L, signed.Convert(new byte[] { 0xFE, 0xFF }));
            Assert.Equal(new byte[] { 0xFE, 0xFF }, signed.ConvertBack(-2L));

            // A two-byte float holds the high half of a single.
            var shortFloat = new FloatModbusConveter(2);
            var bytes = shortFloat.ConvertBack(1.5f);
            Assert.Equal(BitConverter.GetBytes(1.5f).Skip(2).ToArray(), bytes);
            Assert.Equal(1.5f, shortFloat.Convert(bytes));
#pragma warning disable CS0618 // ValueConverter is obsolete
            Assert.Equal(1.5f, ValueConverter.Convert(ValueConverter.ConvertBack(1.5f, ValueTypes.Float, 2).Reverse().ToArray(), ValueTypes.Float));
#pragma warning restore CS0618

            // Modificator 5 holds the signed point position of a fixed-point value.
            var node = new Node(new NodeProperty(), null, null, null, null,
                new List<NodeModificator> { new NodeModificator(1, (int)ModificatorHeader.PointPosition, new byte[] { 2 }) }, 0, 0, false);
            var fixPoint = (FixPoint)new FixPointConverter(2, node).Convert(new byte[] { 0xD2, 0x04 });
            Assert.Equal(1234L, fixPoint.Value);
            Assert.Equal(2, fixPoint.PointPosition);

            // A 3-bit enum narrowed to 2..5 by modificators 7 and 8: a value out of range reads as
            // the first choice.
            var enumNode = new Node(ArraysHelpers.ByteArrayToStructure<NodeProperty>(new byte[] { 3, 0, 4, 0 }), null, null, null, null,
                new List<NodeModificator> { new NodeModificator(1, (int)ModificatorHeader.MinValue, new byte[] { 2 }), new NodeModificator(1, (int)ModificatorHeader.MaxValue, new byte[] { 5 }) }, 0, 0, false);
            var enumValue = (EnumValue)new EnumConverter(enumNode, new string[0]).Convert(new byte[] { 7 });
            Assert.Equal(new[] { 2, 3, 4, 5 }, enumValue.ElementPossibleValues.Select(e => e.Value));
            Assert.Equal(2, enumValue.SelectedValue.Value);
        }

        [Fact]
        public void UnsupportedProtocolOrContainerVersionThrowsVersionException()
        {
            Assert.Throws<VersionException>(() => DeviceProgramReaderFactory.GetDevicProgramReader("5"));

            var plain = ProgramBuilder.BuildPlain(DeviceDescription.Parse(TestDevices.Describe("<folder name='Root'/>")));
            // The first container is the storage container; its header starts 40 bytes in and
            // holds the container version in its third byte.
            Assert.Equal(2, BitConverter.ToInt32(plain, 20));
            plain[20 + 40 + 2] = 2;
            Array.Copy(BitConverter.GetBytes(CrcGenerator.Compute(0xEDB88320u, uint.MaxValue, plain.Skip(12).ToArray())), 0, plain, 8, 4);
            var serializer = new DeviceSerializer(CryptoHelper.Encrypt(plain, "pw"), "Test device", "4.1", new List<AdditionalStatus>());

            Assert.Throws<VersionException>(() => serializer.ReadConfiguration("pw"));
        }
    }
}
