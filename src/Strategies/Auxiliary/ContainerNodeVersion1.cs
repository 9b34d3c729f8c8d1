/*
 * Rebuilds node trees from the nodes area, which is a 16-bit size word followed by records in
 * depth-first order. A record whose first bytes are 0xFF closes the open node. Any other record
 * opens a child of the open node, built from property, value and descriptor-number bytes sized by
 * the header. The descriptor number picks a descriptor, whose bytes are split into modificators,
 * and the injected analyst gives each node its identifier. A node is returned once its closing
 * marker brings the depth back to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.ExtensionMethods;
using CommonMxCommunication.Interfaces.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Strategies.Auxiliary
{
    public class ContainerNodeVersion1 : IContainerNodeStrategy
    {
        private readonly IContainerNodeAnalystStrategy _nodeAnalyst;
        private const int NodesAreaSizeLength = 2; // 2 байта - sizeOf(ushort)
        public ContainerNodeVersion1(IContainerNodeAnalystStrategy nodeAnalyst)
        {
            _nodeAnalyst = nodeAnalyst;
        }
        public int Lenght { get; } = 0; // фиктивное свойство
        // ReSharper disable once FunctionTooLong
        public List<Node> ReadContainerNode(byte[]storageContainer, int offset, StorageContainerHeader header, List<NodeProperty> properties, List<NodeDescriptor> descriptors)
        {
            int currentPosition = 0;
            try
            {
                // With PropertySize 2, NodeValueSize 4 and DescriptorSize 1, an opening record
                // takes 7 bytes, while a closing marker takes only the 2 property bytes.
                var nodeLength = (header.NodeValueSize + header.DescriptorSize + header.PropertySize);
                var zeroNodeLength = header.PropertySize;
                var nodesAreaSize = BitConverter.ToInt16(storageContainer.Skip(offset).Take(NodesAreaSizeLength).ToArray(), 0);
                var configurationTree = storageContainer.Skip(offset + NodesAreaSizeLength).Take(nodesAreaSize).ToArray();

                var depth = 0;

                var nodeIndex = 0;

                var nodes = new List<Node>();

                Node parent = null;

                while (currentPosition < nodesAreaSize)
                {    
                    if (!PeekIsZeroNode(zeroNodeLength, currentPosition, configurationTree))
                    {
                        // An opening record holds the property bytes, then the value bytes, then
                        // the descriptor number, in that order.
                        var nodeValueStorage = configurationTree.Skip(currentPosition + header.PropertySize).Take(header.NodeValueSize).ToArray();
                        var nodeDescriptorRaws = configurationTree.Skip(currentPosition + header.PropertySize + header.NodeValueSize).Take(header.DescriptorSize).ToArray();
                        var rawProperty = configurationTree.Skip(currentPosition).Take(header.PropertySize).ToArray();

                        var property = Node.GetProperty(properties, rawProperty);
                        var nodeModificators = InitializeDescriptor(descriptors, nodeDescriptorRaws, property).ToList();
                        bool isDemo = false;
                        // isDemo stays false for the first node; later nodes get true when they
                        // carry no NameSource modificator.
                        if (nodeIndex > 0)
                        {
                            isDemo = nodeModificators.All(mod => mod.Header != ModificatorHeaders.NameSource);
                        }

                        var nameSourceModificator = nodeModificators.FirstOrDefault(mod => mod.Header == ModificatorHeaders.NameSource);
                        // The position passed here is the record's offset in the nodes area, which
                        // the analyst may use as the identifier.
                        var uid = _nodeAnalyst.GetIdentificator(currentPosition, nameSourceModificator.Value);

                        var node = new Node(property, rawProperty, nodeDescriptorRaws, nodeValueStorage, parent, nodeModificators, nodeIndex, uid, isDemo);

                        // A node opened while no node is open becomes a root; any other node is
                        // added to the open node's children.
                        if (parent != null)
                        {
                            parent.Children.Add(node);
                        }

                        depth++;
                        nodeIndex++;
                        parent = node;
                        currentPosition += nodeLength;
                    }
                    else
                    {
                        // Trace for open A, open B, close, close: depth goes 1, 2, 1, 0, B lands
                        // in A's children, and only the last close adds A to the result before the
                        // open node returns to null.
                        depth--;
                        currentPosition += zeroNodeLength;
                        if (depth == 0)
                            nodes.Add(parent);

                        if (parent != null)
                            parent = parent.Parent;
                    }
                }
                return nodes;
            }
            catch (Exception e)
            {
                // The exception carries the offset within the nodes area where reading failed.
                throw new TreeConstructingException(Resources.ConfigurationProtocol_NodeConstructingError, e, currentPosition);
            }
        }

        /// <summary>
        /// Является ли участок памяти нулевым контейнером.
        /// </summary>
        private bool PeekIsZeroNode(int zeroNodeLength, int position, byte[] configurationTree)
        {
            // Only the first two bytes are tested, so with a longer PropertySize a record counts
            // as a marker based on its first two bytes alone.
            if (zeroNodeLength == 1)
                return configurationTree[position] == 255;
            return configurationTree[position] == 255 && configurationTree[position + 1] == 255;
        }

        /// <summary>
        /// Формление Дескриптора
        /// </summary>
        /// <param name="descriptors"></param>
        /// <param name="nodeDescriptorRaw"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        private IEnumerable<NodeModificator> InitializeDescriptor(List<NodeDescriptor> descriptors, byte[] nodeDescriptorRaw, NodeProperty property)
        {
            // A one-byte number is used as it is, and a two-byte number is read as a 16-bit
            // integer in machine byte order, so [5,1] on a little-endian machine gives 261; any
            // other length throws.
            int NodeDescriptorNumber()
            {
                switch (nodeDescriptorRaw.Length)
                {
                    case 1:
                        return nodeDescriptorRaw[0];
                    case 2:
                        return BitConverter.ToInt16(nodeDescriptorRaw, 0);
                    default:
                        throw new ArgumentOutOfRangeException(null,
                            Resources.ConfigurationProtocol_NodeDescriptorConstructionError);
                }
            }

            // Каждый байт дескриптора равен 255 => в узле не определены параметры.
            if (nodeDescriptorRaw.All(descriptorByte => descriptorByte == 255))
                return new List<NodeModificator>();

            // The all-0xFF check above also returns an empty list for a zero-length descriptor
            // field, because All is true on an empty sequence; otherwise the number indexes the
            // list built by the descriptor reader.
            var nodeDescriptor = descriptors[NodeDescriptorNumber()];
            return InitializeModificators(nodeDescriptor, property);
        }

        /// <summary>
        /// Создаёт на основе дескриптора коллекцию и заполняет её s"свойствами" микроконтроллера
        /// </summary>
        private IEnumerable<NodeModificator> InitializeModificators(NodeDescriptor descriptor, NodeProperty property)
        {
            var nodeModificators = new List<NodeModificator>();
            var currentPosition = 0;
            // At least two bytes must remain, so a single trailing byte is never read as a header.
            while (currentPosition < descriptor.Data.Length - 1)
            {
                var sizeOfDataModificator = 0;
                try
                {
                    var headerOfModificator = descriptor.Data[currentPosition];

                    if (NodeModificator.IsLinksNameSize(headerOfModificator))
                    {
                        sizeOfDataModificator = ModificatorsValues.GetModificatorLenght(Device.NameDeviceSourceHeader);
                    }
                    else if (NodeModificator.IsDynamicSize(headerOfModificator))
                    {
                        currentPosition++;
                        // A dynamic size comes from the byte after the header: for [h,3,x,y,z] the
                        // size is 3, the data is x,y,z and the position ends at 5.
                        sizeOfDataModificator = descriptor.Data[currentPosition];
                    }
                    else if (NodeModificator.IsPropertyBasedSize(headerOfModificator) && property.ValueType == ValueTypes.Enum)
                    {
                        sizeOfDataModificator = property.EnumLength();
                    }
                    else if (NodeModificator.IsPropertyBasedSize(headerOfModificator) && property.ValueType == ValueTypes.String)
                    {
                        // For string properties the size is also the next byte; the post-increment
                        // leaves the position on that size byte, so the step below lands on the
                        // data.
                        sizeOfDataModificator = descriptor.Data[currentPosition++ + 1];
                    }
                    else if (NodeModificator.IsPropertyBasedSize(headerOfModificator))
                    {
                        sizeOfDataModificator = property.ValueSize;
                    }
                    else
                        sizeOfDataModificator = ModificatorsValues.GetModificatorLenght(headerOfModificator);
                    currentPosition++;

                    nodeModificators.Add(new NodeModificator(sizeOfDataModificator, headerOfModificator, descriptor.Data.Skip(currentPosition).Take(sizeOfDataModificator).ToArray()));

                }
                catch (Exception)
                {
                    // A failure stops the walk but keeps the modificators already built, and the
                    // finally block still advances the position before the loop exits.
                    break;
                }
                finally
                {
                    currentPosition += sizeOfDataModificator;
                }
            }
            return nodeModificators;
        }

    }
}
