using System.Collections.Generic;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// The string area of the storage container.
    /// </summary>
    public struct StructContainerStringCollection
    {
        /// <summary>
        /// Size of the area in bytes, without its size word.
        /// </summary>
        public short StringAreaSize { get; set; }

        public List<string> Strings { get; set; }

        public List<List<byte>> RawStrings { get; set; }
    }
}
