using System.Collections.Generic;
using System.Linq;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// A device program read into node trees: the configuration tree, the other top-level trees
    /// of the storage container, and its strings.
    /// </summary>
    public class MxProtocolDevice
    {
        private readonly List<Node> _otherRoots;

        public MxProtocolDevice(Node configurationTree, List<Node> otherRoots, MxRawDevice rawDevice, string name,
            string version, List<string> stringCollection, List<List<byte>> rawStringCollection)
        {
            ConfigurationTree = configurationTree;
            _otherRoots = otherRoots;
            RawDevice = rawDevice;
            Name = name;
            Version = version;
            StringCollection = stringCollection;
            RawStringCollection = rawStringCollection;
        }

        public Node ConfigurationTree { get; }

        public MxRawDevice RawDevice { get; }

        public string Name { get; }

        public string Version { get; }

        public List<string> StringCollection { get; }

        public List<List<byte>> RawStringCollection { get; }

        /// <summary>
        /// Ids of all containers of the program.
        /// </summary>
        public IEnumerable<int> DeviceContainers => RawDevice.ContainersIds;

        /// <summary>
        /// Every node of every top-level tree, the configuration tree first, each parent before
        /// its children.
        /// </summary>
        public IEnumerable<Node> AllNodesFlatten =>
            new[] { ConfigurationTree }.Concat(_otherRoots).SelectMany(Flatten).ToList();

        private static IEnumerable<Node> Flatten(Node node)
        {
            return new[] { node }.Concat(node.Children.SelectMany(Flatten));
        }
    }
}
