using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonMxCommunication.Helpers;
using Configurer.CommonObjects.Interfaces;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// A node of the configuration tree: a folder (catalogue) or a parameter.
    /// </summary>
    public class Node
    {
        public Node(NodeProperty property, byte[] rawProperty, byte[] rawDescriptor, byte[] valueStorage, Node parent,
            List<NodeModificator> modificators, int index, int uid, bool isDemo)
        {
            Property = property;
            RawProperty = rawProperty;
            RawDescriptor = rawDescriptor;
            ValueStorage = valueStorage;
            Parent = parent;
            Modificators = modificators;
            Index = index;
            UID = uid;
            IsDemo = isDemo;
        }

        public NodeProperty Property { get; }

        /// <summary>
        /// The node's property index as stored.
        /// </summary>
        public byte[] RawProperty { get; }

        /// <summary>
        /// The node's descriptor index as stored.
        /// </summary>
        public byte[] RawDescriptor { get; }

        public byte[] ValueStorage { get; }

        public Node Parent { get; }

        public List<Node> Children { get; } = new List<Node>();

        public List<NodeModificator> Modificators { get; }

        /// <summary>
        /// Options found for the node by the tree option analyst.
        /// </summary>
        public List<IOption> Options { get; } = new List<IOption>();

        /// <summary>
        /// Number of nodes read before this one.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Unique identifier: the NameSource modificator or the node's position, as the node
        /// analyst of the protocol version decides.
        /// </summary>
        public int UID { get; }

        /// <summary>
        /// The kind of node, the UID without its low byte (the instance number).
        /// </summary>
        public int UidType => UID >> 8;

        /// <summary>
        /// Set for every node but the first that has no NameSource modificator.
        /// </summary>
        public bool IsDemo { get; }

        public bool IsUidMissing => IsDemo;

        public bool IsFolder => Property.IsFolder;

        /// <summary>
        /// The first name written in place, decoded with its language's code page; the UID when
        /// there is none.
        /// </summary>
        public string Name
        {
            get
            {
                var nameModificator = Modificators.FirstOrDefault(mod => NodeModificator.IsDynamicSize(mod.Header));
                if (nameModificator.Value == null)
                    return UID.ToString();

                var language = SupportedLanguages.LanguageToModificator.Values
                    .FirstOrDefault(lang => lang.Modificator == (nameModificator.Header & 0x0F));
                return Encoding.GetEncoding(language?.TableCode ?? 1251).GetString(nameModificator.Value).TrimEnd('\0');
            }
        }

        /// <summary>
        /// The property at the stored index, one byte or two little-endian bytes.
        /// </summary>
        public static NodeProperty GetProperty(List<NodeProperty> properties, byte[] rawProperty)
        {
            var index = rawProperty.Length == 1 ? rawProperty[0] : BitConverter.ToUInt16(rawProperty, 0);
            return properties[index];
        }
    }
}
