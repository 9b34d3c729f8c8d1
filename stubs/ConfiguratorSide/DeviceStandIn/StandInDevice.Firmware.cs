// Stand-in for an MX-series controller (the configurator's side): taking a firmware image. The
// configurator writes the image, encrypted with the device password, to file 0x90, or to the
// extended file 0x8000 when the device refuses the first. The device decrypts it with its own
// password and keeps the image; a file it cannot decrypt is refused.
// Description: firmwareFile="0x8000" on <device> makes a device that takes firmware only in the
// extended file (the default is 0x90); the other firmware file is refused.
using System.Security.Cryptography;
using System.Xml.Linq;
using CommonMxCommunication.Helpers;
using Modbus;

namespace ConfiguratorSide.DeviceStandIn
{
    public partial class StandInDevice
    {
        public const ushort FirmwareFile = 0x90;
        public const ushort ExtendedFirmwareFile = 0x8000;

        /// <summary>The last firmware image taken, decrypted; null before any.</summary>
        public byte[] Firmware { get; private set; }

        /// <summary>The file this device takes firmware in.</summary>
        public ushort OwnFirmwareFile =>
            (ushort)(DeviceDescription.ParseNumber((string)Description.Element?.Attribute("firmwareFile")) ?? FirmwareFile);

        /// <summary>Takes a firmware file; throws SlaveException to refuse it.</summary>
        private void ReceiveFirmware(ushort file, byte[] content)
        {
            if (file != FirmwareFile && file != ExtendedFirmwareFile)
                return;
            if (file != OwnFirmwareFile)
                throw new SlaveException(WriteFileFunction, IllegalDataAddress);
            try
            {
                Firmware = CryptoHelper.Decrypt(content, Password);
            }
            catch (CryptographicException)
            {
                throw new SlaveException(WriteFileFunction, IllegalDataValue);
            }
        }
    }
}
