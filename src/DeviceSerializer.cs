/*
 * Turns an encrypted device program into an MxProtocolDevice. It decrypts the program with the
 * password, checks the stored checksum, and splits the program into containers with a reader
 * chosen by version. It then parses the storage container into a node tree whose first node
 * becomes the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Factories;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Interfaces;
using Configurer.CommonObjects.DeviceInfoClasses;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication
{
    public class DeviceSerializer
    {
        private readonly byte[] _deviceProgram;
        private readonly string _deviceName;
        private readonly string _version;
        private readonly List<AdditionalStatus> _additionalStatuses;

        public DeviceSerializer(byte[] deviceProgram, string deviceName, string version, List<AdditionalStatus> additionalStatuses)
        {
            _deviceProgram = deviceProgram;
            _deviceName = deviceName;
            _version = version;
            _additionalStatuses = additionalStatuses;
        }

        public MxProtocolDevice ReadConfiguration(string password)
        {
            // The reader is chosen from the version alone, before decryption; it must build the
            // raw device before its storage container version is read.
            IDeviceProgramReaderStrategy reader = DeviceProgramReaderFactory.GetDevicProgramReader(_version);

            var plainProgram = CryptoHelper.Decrypt(_deviceProgram, password, PaddingMode.None);
            
            // A mismatch is logged and thrown as TreeConstructingException carrying the CRC error
            // text.
            if (!CheckFileCrc(plainProgram))
            {
                var exception = new TreeConstructingException(Resources.ConfigurationProtocol_CrcCheckError);
                JalmenexLogging.LogErrorException(typeof(DeviceSerializer), "ctor", $"Version {_version}", exception);
                throw exception;
            }

            var rawDevice = reader.GetMxRawDevice(plainProgram);

            // StorageContainer is converted to an array twice, once to read the container version
            // and once to parse the tree.
            var container = StorageContainerReaderFacotory
                .GetStorageContainerReader(reader.ReadStorageContainerVersion(rawDevice.StorageContainer.ToArray()), _additionalStatuses, _version)
                .ReadStorageContainerTree(rawDevice.StorageContainer.ToArray());

            List<Node> nodes = container.Nodes.ToList();
            // The first parsed node is the root and the rest follow it; an empty node list makes
            // First throw InvalidOperationException.
            return new MxProtocolDevice(nodes.First(), nodes.Skip(1).ToList(), rawDevice, _deviceName, _version, container.Strings, container.RawStrings);
        }

        private static bool CheckFileCrc(byte[] plainDeviceProgram)
        {
            // The checksum covers every byte from offset 0x00C to the end, using polynomial
            // 0xEDB88320 and initial value uint.MaxValue.
            var crc = CrcGenerator.Compute(0xEDB88320, uint.MaxValue, plainDeviceProgram.Skip(0x00C).ToArray());
            // The expected value is the unsigned 32-bit number stored at offset 8, in the
            // platform's byte order; fewer than four bytes there make BitConverter throw.
            var crcFromPlainDeviceProgram = BitConverter.ToUInt32(plainDeviceProgram.Skip(0x008).Take(ProtocolDefaultValues.UintSize).ToArray(), 0); 

            return crcFromPlainDeviceProgram == crc;
        }
    }
}
