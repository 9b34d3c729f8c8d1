// Stand-in for an MX-series controller (the configurator's side): the device's archive. The
// description's <archive> element lists its parts and their records; the device keeps each part
// as a file from 0x1000 on and an index file 0x4000 with one 4-byte entry per part (the part's
// length in bytes), all encrypted with its password.
// A record is the time (4 bytes, seconds since 2000-01-01 UTC, least significant first), ';',
// then the fields "UID;value;status" (UID and value in hex, most significant byte first), then
// the record end (the record's or the archive's end attribute in hex, CR LF by default).
// Description:
// <archive end="0D0A">
//   <part>
//     <record time="2024-05-01T10:00:00" uid="0x00400201" value="23" status="1"/>
//     <record time="..." uid="..." raw="field text as is" status="0" end=""/>
//   </part>
// </archive>
// value is in the form of the parameter's type (see ProgramBuilder.RegisterBytes); raw is written
// as it is (e.g. for a UID the device does not have). status defaults to 1.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CommonMxCommunication.Helpers;

namespace ConfiguratorSide.DeviceStandIn
{
    public partial class StandInDevice
    {
        public const ushort ArchiveIndexFile = 0x4000;
        public const ushort FirstArchivePartFile = 0x1000;

        /// <summary>The archive's index and parts from the description's archive element, encrypted with the present password.</summary>
        private void BuildArchive()
        {
            var archive = Description.Element?.Element("archive");
            if (archive == null)
                return;
            var end = DeviceDescription.ParseHex((string)archive.Attribute("end") ?? "0D0A");
            var parts = archive.Elements("part")
                .Select(part => part.Elements("record").SelectMany(record => ArchiveRecord(record, end)).ToArray())
                .ToList();
            Files[ArchiveIndexFile] = CryptoHelper.Encrypt(parts.SelectMany(part => BitConverter.GetBytes(part.Length)).ToArray(), Password);
            for (var i = 0; i < parts.Count; i++)
                Files[(ushort)(FirstArchivePartFile + i)] = CryptoHelper.Encrypt(parts[i], Password);
        }

        private byte[] ArchiveRecord(XElement record, byte[] end)
        {
            var time = DateTime.Parse((string)record.Attribute("time"), CultureInfo.InvariantCulture);
            var uid = (int)DeviceDescription.ParseNumber((string)record.Attribute("uid"));
            var value = (string)record.Attribute("raw");
            if (value == null)
            {
                var node = Description.AllNodes.First(n => !n.IsFolder && n.Uid == uid);
                value = string.Concat(ProgramBuilder.RegisterBytes(node, (string)record.Attribute("value")).Reverse().Select(b => b.ToString("X2")));
            }
            var fields = $"{uid:X8};{value};{(string)record.Attribute("status") ?? "1"}";
            return BitConverter.GetBytes((uint)(time - ProtocolDefaultValues.BaseProtocolDate).TotalSeconds)
                .Concat(new[] { (byte)';' })
                .Concat(Encoding.GetEncoding(1251).GetBytes(fields))
                .Concat(record.Attribute("end") != null ? DeviceDescription.ParseHex((string)record.Attribute("end")) : end)
                .ToArray();
        }
    }
}
