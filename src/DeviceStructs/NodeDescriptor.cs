namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// One descriptor of the descriptor area: the modificators of the nodes that point to it.
    /// </summary>
    public class NodeDescriptor
    {
        public NodeDescriptor(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
