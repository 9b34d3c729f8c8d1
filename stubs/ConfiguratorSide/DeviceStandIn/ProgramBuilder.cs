// Stand-in for an MX-series controller (the configurator's side): builds the device's program
// file from a device description, in the container format that src/Strategies read: plain
// program header with its CRC-32, the storage container (header, property, node, descriptor
// and string areas), the other containers, all encrypted with the
// library's CryptoHelper and the device password. It also encodes values the way the library's
// converters read them, for the registers and for the default/min/max modificators.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Helpers;

namespace ConfiguratorSide.DeviceStandIn
{
    public static class ProgramBuilder
    {
        private const int StorageContainerId = 2;
        private const int HeaderSize = 68;

        /// <summary>The program file as the device keeps it: encrypted with the password.</summary>
        public static byte[] Build(DeviceDescription description, string password) =>
            CryptoHelper.Encrypt(BuildPlain(description), password);

        /// <summary>The plain (decrypted) program with its CRC.</summary>
        public static byte[] BuildPlain(DeviceDescription description)
        {
            var containers = new List<byte[]> { BuildStorageContainer(description) };
            foreach (var container in description.Containers)
                containers.Add(Int32(container.Key).Concat(Int32(8 + container.Value.Length)).Concat(container.Value).ToArray());

            var plain = new byte[20].Concat(containers.SelectMany(c => c)).ToArray();
            Int32(containers.Count).CopyTo(plain, 16);
            BitConverter.GetBytes(CrcGenerator.Compute(0xEDB88320, uint.MaxValue, plain.Skip(12).ToArray())).CopyTo(plain, 8);
            return plain;
        }

        private static byte[] BuildStorageContainer(DeviceDescription description)
        {
            var properties = new List<byte[]>();
            var descriptors = new List<byte[]>();
            var strings = new List<string>();
            var nodes = description.AllNodes.ToList();

            var propertyIndex = nodes.Select(node => IndexOfOrAdd(properties, PropertyOf(node))).ToList();
            var descriptorIndex = nodes.Select(node =>
            {
                var descriptor = DescriptorOf(node, strings);
                if (descriptor.Length == 0)
                    return -1;
                descriptors.Add(descriptor);
                return descriptors.Count - 1;
            }).ToList();

            // Index widths: an index of all 0xFF bytes is the end marker (properties) or "no
            // modificators" (descriptors), so one byte holds at most 255 entries.
            var propertyWidth = properties.Count < 0xFF ? 1 : 2;
            var descriptorWidth = descriptors.Count < 0xFF ? 1 : 2;

            var nodeArea = new List<byte>();
            var position = 0;
            void Emit(DescriptionNode node)
            {
                var i = position++;
                nodeArea.AddRange(BitConverter.GetBytes((ushort)propertyIndex[i]).Take(propertyWidth));
                nodeArea.AddRange(descriptorIndex[i] < 0
                    ? Enumerable.Repeat((byte)0xFF, descriptorWidth)
                    : BitConverter.GetBytes((ushort)descriptorIndex[i]).Take(descriptorWidth));
                foreach (var child in node.Children)
                    Emit(child);
                nodeArea.AddRange(Enumerable.Repeat((byte)0xFF, propertyWidth));
            }
            foreach (var tree in description.Trees)
                Emit(tree);
            if (nodeArea.Count > short.MaxValue)
                throw new InvalidOperationException("The node area of the program is too large.");

            var stringArea = strings.SelectMany(text => Encoding.GetEncoding(1251).GetBytes(text).Concat(new byte[1])).ToArray();

            var body = new List<byte>();
            body.AddRange(BitConverter.GetBytes((short)(properties.Count * 4)));
            body.AddRange(properties.SelectMany(p => p));
            var nodeOffset = HeaderSize + body.Count;
            body.AddRange(BitConverter.GetBytes((short)nodeArea.Count));
            body.AddRange(nodeArea);
            body.AddRange(BitConverter.GetBytes((ushort)descriptors.Sum(d => d.Length + 1)));
            body.AddRange(descriptors.SelectMany(d => new[] { (byte)d.Length }.Concat(d)));
            var stringOffset = HeaderSize + body.Count;
            body.AddRange(BitConverter.GetBytes((short)stringArea.Length));
            body.AddRange(stringArea);

            var header = new byte[HeaderSize];
            header[2] = 1;                       // storage container version
            header[3] = (byte)propertyWidth;
            header[4] = 0;                       // node value storage size
            header[5] = (byte)descriptorWidth;
            BitConverter.GetBytes((uint)nodeOffset).CopyTo(header, 8);
            BitConverter.GetBytes((uint)stringOffset).CopyTo(header, 12);

            // The blocks the reader skips before the header are left empty.
            var storage = new byte[40].Concat(header).Concat(body).ToArray();
            Int32(StorageContainerId).CopyTo(storage, 0);
            Int32(storage.Length).CopyTo(storage, 4);
            return storage;
        }

        /// <summary>Property record: uint16 value (size or folder kind), type code, flags.</summary>
        private static byte[] PropertyOf(DescriptionNode node)
        {
            var value = (ushort)(node.IsFolder ? node.Kind : node.Size);
            var flags = (byte)((node.IsFolder ? 0x01 : 0) | (node.WriteOnly ? 0x02 : 0));
            return BitConverter.GetBytes(value).Concat(new[] { node.IsFolder ? (byte)0 : (byte)node.Type, flags }).ToArray();
        }

        private static byte[] DescriptorOf(DescriptionNode node, List<string> strings)
        {
            var bytes = new List<byte>();
            void Add(ModificatorHeader header, IEnumerable<byte> value)
            {
                bytes.Add((byte)header);
                bytes.AddRange(value);
            }

            foreach (var name in node.Names.OrderBy(n => n.Key))
            {
                var text = Encoding.GetEncoding(CodePage(name.Key)).GetBytes(name.Value);
                Add(ModificatorHeader.Name | (ModificatorHeader)name.Key, new[] { (byte)text.Length }.Concat(text));
            }
            if (node.Uid != null)
                Add(ModificatorHeader.NameSource, Int32(node.Uid.Value));
            if (node.Access != null || node.Operative)
                Add(ModificatorHeader.Access, new[] { (byte)((node.Access ?? 0) | (node.Operative ? 0x20 : 0)) });
            if (node.Register != null)
                Add(ModificatorHeader.InitData, BitConverter.GetBytes(node.Register.Value));
            if (node.PointPosition != null)
                Add(ModificatorHeader.PointPosition, new[] { (byte)(sbyte)node.PointPosition.Value });
            if (node.Default != null)
                Add(ModificatorHeader.DefaualtValue, ModificatorValue(node, node.Default));
            if (node.Min != null)
                Add(ModificatorHeader.MinValue, ModificatorValue(node, node.Min));
            var max = node.Max ?? (node.Type == ValueTypes.Enum && node.Labels != null ? (node.Labels.Count - 1).ToString() : null);
            if (max != null)
                Add(ModificatorHeader.MaxValue, ModificatorValue(node, max));
            if (node.Display != null)
                Add(ModificatorHeader.Display, new[] { node.Display.Value });
            if (node.Labels != null)
            {
                Add(ModificatorHeader.StringsStart, BitConverter.GetBytes((ushort)strings.Count));
                strings.AddRange(node.Labels);
            }
            if (node.Suffix != null)
            {
                Add(ModificatorHeader.Suffix, BitConverter.GetBytes((ushort)strings.Count));
                strings.Add(node.Suffix);
            }
            if (node.Archived)
                Add(ModificatorHeader.Value, new[] { ModificatorsValues.IsArchivable });
            foreach (var modificator in node.Modificators)
                Add((ModificatorHeader)modificator.Key, modificator.Value);

            if (bytes.Count > byte.MaxValue)
                throw new InvalidOperationException($"The modificators of node '{node}' take more than 255 bytes.");
            return bytes.ToArray();
        }

        /// <summary>Default, min and max: a string is its length byte and text, others the value bytes.</summary>
        private static byte[] ModificatorValue(DescriptionNode node, string text)
        {
            var value = EncodeValue(node, text);
            return node.Type == ValueTypes.String ? new[] { (byte)value.Length }.Concat(value).ToArray() : value;
        }

        /// <summary>
        /// The value bytes as the device keeps them in its registers: little-endian numbers of the
        /// node's size, floats in IEEE form, fixed point as the integer value * 10^point, dates as
        /// seconds since 2000-01-01, time as seconds, enum as the item number, text zero-padded to
        /// the size. Register i holds bytes 2i (low half) and 2i+1.
        /// </summary>
        public static byte[] RegisterBytes(DescriptionNode node, string text)
        {
            var size = node.Type == ValueTypes.Enum ? (node.Size + 7) / 8 : node.Size;
            var value = text == null ? new byte[0] : EncodeValue(node, text);
            if (value.Length > size)
                throw new FormatException($"The value '{text}' of node '{node}' does not fit {size} bytes.");
            return value.Concat(new byte[size - value.Length]).ToArray();
        }

        private static byte[] EncodeValue(DescriptionNode node, string text)
        {
            var size = node.Type == ValueTypes.Enum ? (node.Size + 7) / 8 : node.Size;
            var culture = CultureInfo.InvariantCulture;
            switch (node.Type)
            {
                case ValueTypes.Float:
                    return size > 4
                        ? BitConverter.GetBytes(double.Parse(text, culture))
                        : BitConverter.GetBytes(float.Parse(text, culture)).Skip(4 - size).ToArray();
                case ValueTypes.FixPointFloat:
                    var number = decimal.Parse(text, culture);
                    for (var i = 0; i < (node.PointPosition ?? 0); i++) number *= 10;
                    for (var i = 0; i > (node.PointPosition ?? 0); i--) number /= 10;
                    return Integer((ulong)(long)Math.Round(number), size);
                case ValueTypes.Unsigned:
                case ValueTypes.Enum:
                    return Integer(text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        ? ulong.Parse(text.Substring(2), NumberStyles.HexNumber, culture)
                        : ulong.Parse(text, culture), size);
                case ValueTypes.Signed:
                    return Integer((ulong)long.Parse(text, culture), size);
                case ValueTypes.DateTime:
                case ValueTypes.Date:
                    return Integer((ulong)(DateTime.Parse(text, culture) - ProtocolDefaultValues.BaseProtocolDate).TotalSeconds, size);
                case ValueTypes.Time:
                    return Integer((ulong)TimeSpan.Parse(text, culture).TotalSeconds, size);
                case ValueTypes.String:
                    return Encoding.GetEncoding(CodePage(MainLanguage(node))).GetBytes(text);
                default:
                    return DeviceDescription.ParseHex(text);
            }
        }

        /// <summary>The language the library reads the node's texts in: the only one, else the first non-English.</summary>
        private static int MainLanguage(DescriptionNode node)
        {
            var languages = node.Names.Keys.OrderBy(k => k).ToList();
            if (languages.Count == 1)
                return languages[0];
            return languages.Where(k => k != 1).DefaultIfEmpty(1).First();
        }

        private static int CodePage(int language) => language == 3 ? 28591 : 1251;

        private static byte[] Integer(ulong value, int size) => BitConverter.GetBytes(value).Concat(new byte[8]).Take(size).ToArray();

        private static byte[] Int32(int value) => BitConverter.GetBytes(value);

        private static int IndexOfOrAdd(List<byte[]> list, byte[] item)
        {
            var index = list.FindIndex(existing => existing.SequenceEqual(item));
            if (index >= 0)
                return index;
            list.Add(item);
            return list.Count - 1;
        }
    }
}
