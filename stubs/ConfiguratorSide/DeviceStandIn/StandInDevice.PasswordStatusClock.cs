// Stand-in for an MX-series controller (the configurator's side): the device's status file (1),
// its password file (16), its restart file (0xDEAD) and its clock (the registers of the time
// folder). The status file is the description's <status> element: its first line is the element
// without its text (naming the encoding, e.g. <status encoding="utf-8" />), then the element's
// text lines ("name;value;status" rows), encrypted with the device password. The password and
// restart files come encrypted with the device password.
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CommonMxCommunication.Helpers;
using Modbus;

namespace ConfiguratorSide.DeviceStandIn
{
    public partial class StandInDevice
    {
        public const ushort StatusFile = 1;
        public const ushort PasswordFile = 16;
        public const ushort RestartFile = 0xDEAD;

        private const byte WriteFileFunction = 21;
        private const int TimeFolderKind = 0x001E;
        private const string RestartText = "I will restart the device now!";

        /// <summary>How many times the device took the restart file.</summary>
        public int Restarts { get; private set; }

        /// <summary>The status file from the description's status element, encrypted with the present password.</summary>
        private void BuildStatusFile()
        {
            var status = Description.Element?.Element("status");
            if (status == null)
                return;
            var encodingName = (string)status.Attribute("encoding");
            var encoding = encodingName == null ? Encoding.GetEncoding(1251) : Encoding.GetEncoding(encodingName);
            var rows = status.Value.Split('\n').Select(row => row.Trim()).Where(row => row.Length > 0);
            var text = string.Join("\r\n", new[] { new XElement(status.Name, status.Attributes()).ToString() }.Concat(rows));
            Files[StatusFile] = CryptoHelper.Encrypt(encoding.GetBytes(text), Password);
        }

        /// <summary>
        /// Takes a new password (encrypted with the present one; the program and status file are
        /// then encrypted with the new one) or a restart request; refuses either when it does not
        /// decrypt with the present password. True when the file was one of them.
        /// </summary>
        private bool TakePasswordOrRestartFile(ushort file, byte[] content)
        {
            switch (file)
            {
                case PasswordFile:
                    Password = Encoding.GetEncoding(1251).GetString(DecryptOrRefuse(content));
                    RebuildProgram();
                    return true;
                case RestartFile:
                    if (Encoding.ASCII.GetString(DecryptOrRefuse(content)) != RestartText)
                        throw new SlaveException(WriteFileFunction, IllegalDataValue);
                    Restarts++;
                    return true;
                default:
                    return false;
            }
        }

        private byte[] DecryptOrRefuse(byte[] content)
        {
            try
            {
                return CryptoHelper.Decrypt(content, Password);
            }
            catch (Exception)
            {
                throw new SlaveException(WriteFileFunction, IllegalDataValue);
            }
        }

        /// <summary>
        /// The time folder's children are: time read, time write, trigger, time zone. When 1 is
        /// written to the trigger, the written time becomes the device's time.
        /// </summary>
        private void ApplyClock(ushort start, ushort[] values)
        {
            var clock = Description.AllNodes.FirstOrDefault(node => node.IsFolder && node.Kind == TimeFolderKind);
            if (clock == null || clock.Children.Count < 4 || clock.Children.Take(3).Any(node => node.Register == null))
                return;
            var trigger = clock.Children[2].Register.Value;
            if (trigger < start || trigger >= start + values.Length || values[trigger - start] != 1)
                return;
            var write = clock.Children[1];
            SetBytes(clock.Children[0].Register.Value, GetBytes(write.Register.Value, (write.Size + 1) / 2));
        }
    }
}
