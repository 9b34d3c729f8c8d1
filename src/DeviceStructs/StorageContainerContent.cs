using System.Collections.Generic;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// What the storage container holds: its top-level node trees and its strings.
    /// </summary>
    public class StorageContainerContent
    {
        public StorageContainerContent(List<Node> nodes, List<string> strings, List<List<byte>> rawStrings)
        {
            Nodes = nodes;
            Strings = strings;
            RawStrings = rawStrings;
        }

        public List<Node> Nodes { get; }

        public List<string> Strings { get; }

        /// <summary>
        /// The undecoded bytes of each string, at the same index as Strings.
        /// </summary>
        public List<List<byte>> RawStrings { get; }
    }
}
