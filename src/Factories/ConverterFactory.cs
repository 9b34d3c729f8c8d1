/*
 * Picks the Modbus value converter for one configuration node from its element type. Most
 * converters are sized by the node's value size in bytes. Float nodes can be wrapped with
 * error-code handling depending on their Display modificator. Enum nodes get the string resources
 * for their labels, and String nodes get the locale list. Element types with no case here throw.
 */
using CommonMxCommunication.Converters;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.ExtensionMethods;
using CommonMxCommunication.Interfaces;
using Configurer.CommonObjects.ConfigurationClasses;
using Jalmenex.Common.CommonResources.Structs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonMxCommunication.Factories {
    public static class ConverterFactory {
        public static IModbusValueConverter GetConverter(ElementType elementType, Node node, IList<string> stringResources, IEnumerable<int> locales) {
            // The node's value size is the byte width for the width-dependent converters; the
            // Stream, Enum and IpAddress converters do not take it.
            var byteSize = (int)node.Property.ValueSize;

            switch (elementType) {
                case ElementType.Float:
                    var display = node.Modificators
                        .FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Display).Value;
                    // A null Display value falls through to the plain float converter. Only a
                    // first Display byte of 3 wraps the float converter so that it also maps error
                    // codes, using the shared ErrorCodeStringCollection strings.
                    if (display != null && display[0] == 3) {
                        return new DecimalWithErrorCodeConveter<FloatModbusConveter>(byteSize, ErrorCodeStringCollection.Strings);
                    }

                    return new FloatModbusConveter(byteSize);

                case ElementType.Unsigned:
                    return new UnsignedModbusConverter(byteSize);

                case ElementType.Signed:
                    return new SignedModbusConverter(byteSize);

                case ElementType.Date:
                    return new DateConveter(byteSize);

                case ElementType.DateTime:
                    return new DateTimeConveter(byteSize);

                case ElementType.Time:
                    return new TimeConverter(byteSize);

                case ElementType.String:
                    // Only the string converter uses the locales argument, and only the enum
                    // converter below uses stringResources.
                    return new StringConverter(byteSize, locales);                    

                case ElementType.Stream:
                    return new StreamConveter();

                case ElementType.FixPoint:
                    return new FixPointConverter(byteSize, node);

                case ElementType.Enum:
                    return new EnumConverter(node, stringResources);

                case ElementType.IpAddress:
                    return new IpAddressConverter();

                default:
                    // Any element type not matched above, including one added to the enum later,
                    // fails here instead of returning a default converter.
                    throw new ArgumentOutOfRangeException(nameof(elementType));
            }
        }
    }
}
