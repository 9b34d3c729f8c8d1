// Stand-in for an MX-series controller (the configurator's side): the plain description a
// stand-in device is loaded from. It holds the device's identity strings, its password and slave
// address, the containers of its program and its node trees (folders and parameters with their
// names, value types, sizes, registers, access, values, UIDs and modificators).
//
// Description file (XML), every number decimal or 0x-hex:
// <device name="..." firmware="..." factoryNumber="..." protocol="4.1" password="..." slave="1"
//         host="127.0.0.1" port="502" language="en"
//         algorithmName="..." algorithmGroup="..." algorithmNumber="..." algorithmVersion="...">
//   <container id="0x0190" data="hex bytes"/>            more program containers (optional)
//   <folder name="..." kind="0x001E" uid="..." access="rw">   first top-level folder = configuration tree
//     <parameter name="..." type="unsigned" size="2" register="0x0100" access="rw" value="5"
//                uid="..." default="..." min="..." max="..." point="1" display="0" suffix="..."
//                labels="Off;On" archived="true" writeOnly="true" operative="true"/>
//     <name lang="ru">...</name>                          a name in one more language
//     <modificator header="0x0C" value="01"/>             any other modificator, value in hex
//   </folder>
// </device>
// Types: float, fixpoint, unsigned, signed, enum, datetime, date, time, string, stream.
// Size is in bytes, for enum in bits. Access: rw, ro, disabled or a number (the access byte).
// Elements and attributes the loader does not know are kept in Element for later use.
// <status encoding="utf-8">name;value;status rows</status>: the status file (file 1), see
// StandInDevice.PasswordStatusClock.cs.
// <archive end="0D0A"><part><record time="..." uid="..." value="..." status="1"/></part></archive>:
// the archive index (file 0x4000) and parts (0x1000 on), see StandInDevice.Archive.cs.
// firmwareFile="0x8000" on <device>: the file it takes firmware in (default 0x90), see StandInDevice.Firmware.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CommonMxCommunication.DeviceStructs;

namespace ConfiguratorSide.DeviceStandIn
{
    public class DeviceDescription
    {
        /// <summary>Language nibbles of the name modificators.</summary>
        public static readonly IReadOnlyDictionary<string, int> Languages =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { { "en", 1 }, { "ru", 2 }, { "de", 3 }, { "uk", 4 } };

        public string Name { get; set; } = "";
        public string FirmwareVersion { get; set; } = "";
        public string FactoryNumber { get; set; } = "";
        public string ProtocolVersion { get; set; } = "4.1";
        public string Password { get; set; } = "";
        public byte SlaveAddress { get; set; } = 1;
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 502;

        /// <summary>Language nibble of the plain "name" attributes.</summary>
        public int Language { get; set; } = 1;

        /// <summary>Null: the device does not hold that register (it answers exception 2).</summary>
        public string AlgorithmName { get; set; }
        public string AlgorithmGroup { get; set; }
        public string AlgorithmNumber { get; set; }
        public string AlgorithmVersion { get; set; }

        /// <summary>Program containers besides the storage container: id and payload.</summary>
        public List<KeyValuePair<int, byte[]>> Containers { get; } = new List<KeyValuePair<int, byte[]>>();

        /// <summary>The node trees; the first one is the configuration tree.</summary>
        public List<DescriptionNode> Trees { get; } = new List<DescriptionNode>();

        /// <summary>The element the description was read from (null when built in code).</summary>
        public XElement Element { get; private set; }

        /// <summary>Every node of every tree, parents before children.</summary>
        public IEnumerable<DescriptionNode> AllNodes => Trees.SelectMany(tree => tree.Flatten());

        public static DeviceDescription Load(string path) => FromXml(XDocument.Load(path).Root);

        public static DeviceDescription Parse(string xml) => FromXml(XElement.Parse(xml));

        public static DeviceDescription FromXml(XElement device)
        {
            var description = new DeviceDescription
            {
                Element = device,
                Name = (string)device.Attribute("name") ?? "",
                FirmwareVersion = (string)device.Attribute("firmware") ?? "",
                FactoryNumber = (string)device.Attribute("factoryNumber") ?? "",
                ProtocolVersion = (string)device.Attribute("protocol") ?? "4.1",
                Password = (string)device.Attribute("password") ?? "",
                SlaveAddress = (byte)(ParseNumber((string)device.Attribute("slave")) ?? 1),
                Host = (string)device.Attribute("host") ?? "127.0.0.1",
                Port = (int)(ParseNumber((string)device.Attribute("port")) ?? 502),
                Language = LanguageOf((string)device.Attribute("language") ?? "en"),
                AlgorithmName = (string)device.Attribute("algorithmName"),
                AlgorithmGroup = (string)device.Attribute("algorithmGroup"),
                AlgorithmNumber = (string)device.Attribute("algorithmNumber"),
                AlgorithmVersion = (string)device.Attribute("algorithmVersion"),
            };
            foreach (var container in device.Elements("container"))
                description.Containers.Add(new KeyValuePair<int, byte[]>((int)ParseNumber((string)container.Attribute("id")),
                    ParseHex((string)container.Attribute("data"))));
            foreach (var tree in device.Elements().Where(IsNode))
                description.Trees.Add(ReadNode(tree, description.Language));
            return description;
        }

        private static bool IsNode(XElement element) => element.Name == "folder" || element.Name == "parameter";

        private static DescriptionNode ReadNode(XElement element, int language)
        {
            string Text(string name) => (string)element.Attribute(name);
            bool Flag(string name) => string.Equals(Text(name), "true", StringComparison.OrdinalIgnoreCase);

            var node = new DescriptionNode
            {
                IsFolder = element.Name == "folder",
                Kind = (int)(ParseNumber(Text("kind")) ?? 0),
                Type = ParseType(Text("type") ?? "unsigned"),
                Size = (int)(ParseNumber(Text("size")) ?? 2),
                Uid = (int?)ParseNumber(Text("uid")),
                Register = (ushort?)ParseNumber(Text("register")),
                Access = ParseAccess(Text("access")),
                Operative = Flag("operative"),
                WriteOnly = Flag("writeOnly"),
                Archived = Flag("archived"),
                Value = Text("value"),
                Default = Text("default"),
                Min = Text("min"),
                Max = Text("max"),
                PointPosition = (int?)ParseNumber(Text("point")),
                Display = (byte?)ParseNumber(Text("display")),
                Suffix = Text("suffix"),
                Labels = Text("labels")?.Split(';').ToList(),
            };
            if (Text("name") != null)
                node.Names[language] = Text("name");
            foreach (var name in element.Elements("name"))
                node.Names[LanguageOf((string)name.Attribute("lang"))] = name.Value;
            foreach (var modificator in element.Elements("modificator"))
                node.Modificators.Add(new KeyValuePair<byte, byte[]>((byte)ParseNumber((string)modificator.Attribute("header")),
                    ParseHex((string)modificator.Attribute("value"))));
            foreach (var child in element.Elements().Where(IsNode))
                node.Children.Add(ReadNode(child, language));
            return node;
        }

        private static int LanguageOf(string code) =>
            Languages.TryGetValue(code ?? "", out var nibble) ? nibble : throw new FormatException($"Unknown language '{code}'.");

        private static ValueTypes ParseType(string type)
        {
            if (string.Equals(type, "fixpoint", StringComparison.OrdinalIgnoreCase))
                return ValueTypes.FixPointFloat;
            return (ValueTypes)Enum.Parse(typeof(ValueTypes), type, true);
        }

        private static byte? ParseAccess(string access)
        {
            switch (access?.ToLowerInvariant())
            {
                case null: return null;
                case "rw": return 0x04;
                case "ro": return 0x02;
                case "disabled": return 0x00;
                default: return (byte)ParseNumber(access);
            }
        }

        /// <summary>A decimal or 0x-hex number; null for null.</summary>
        public static long? ParseNumber(string text)
        {
            if (text == null)
                return null;
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>Hex bytes, spaces allowed ("01 0A FF"); empty for null.</summary>
        public static byte[] ParseHex(string text)
        {
            var digits = new string((text ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray());
            return Enumerable.Range(0, digits.Length / 2)
                .Select(i => byte.Parse(digits.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture))
                .ToArray();
        }
    }

    /// <summary>One folder or parameter of a device description.</summary>
    public class DescriptionNode
    {
        public bool IsFolder { get; set; }

        /// <summary>A folder's kind (its property value), e.g. 0x001E for the time folder.</summary>
        public int Kind { get; set; }

        public ValueTypes Type { get; set; } = ValueTypes.Unsigned;

        /// <summary>Bytes of the value; bits for Enum.</summary>
        public int Size { get; set; } = 2;

        /// <summary>Names by language nibble (1 en, 2 ru, 3 de, 4 uk).</summary>
        public Dictionary<int, string> Names { get; } = new Dictionary<int, string>();

        /// <summary>Null: no UID modificator (the reader then uses the node's position).</summary>
        public int? Uid { get; set; }

        /// <summary>First holding register of the value; null: none.</summary>
        public ushort? Register { get; set; }

        /// <summary>The access modificator's byte; null: none.</summary>
        public byte? Access { get; set; }

        public bool Operative { get; set; }
        public bool WriteOnly { get; set; }
        public bool Archived { get; set; }

        /// <summary>Values as text in the form of the type (see ProgramBuilder.RegisterBytes).</summary>
        public string Value { get; set; }
        public string Default { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }

        public int? PointPosition { get; set; }
        public byte? Display { get; set; }

        /// <summary>Unit, kept in the program's string area.</summary>
        public string Suffix { get; set; }

        /// <summary>Enum item labels from item 0, kept in the program's string area.</summary>
        public List<string> Labels { get; set; }

        /// <summary>Further modificators: header and value bytes, written as given.</summary>
        public List<KeyValuePair<byte, byte[]>> Modificators { get; } = new List<KeyValuePair<byte, byte[]>>();

        public List<DescriptionNode> Children { get; } = new List<DescriptionNode>();

        public IEnumerable<DescriptionNode> Flatten() => new[] { this }.Concat(Children.SelectMany(child => child.Flatten()));

        public override string ToString() => Names.Values.FirstOrDefault() ?? Uid?.ToString("X") ?? "";
    }
}
