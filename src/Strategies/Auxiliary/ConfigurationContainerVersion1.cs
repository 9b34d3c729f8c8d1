/*
 * Finds where the configuration data starts in a storage container and returns the bytes from
 * there to the end, using three 32-bit values read in machine byte order at offsets 16, 20 and 36.
 */
using System;
using System.Linq;
using CommonMxCommunication.Interfaces.Auxiliary;

namespace CommonMxCommunication.Strategies.Auxiliary
{
    public class ConfigurationContainerVersion1 : IConfigurationContainerStrategy
    {
        public byte[] ReadConfiguration(byte[] storageContainer)
        {
            return storageContainer.Skip(HeaderPosition(storageContainer)).ToArray();
        }

        public int HeaderPosition(byte[] storageContainer)
        {
            var descriptorPropertyDataOffset = BitConverter.ToInt32(storageContainer.Skip(16).Take(4).ToArray(), 0);
            var propertyDataOffset = BitConverter.ToInt32(storageContainer.Skip(20).Take(4).ToArray(), 0);
            var modificatorsCount = BitConverter.ToInt32(storageContainer.Skip(36).Take(4).ToArray(), 0);
            // With 100 at offset 16, 50 at offset 20 and 3 at offset 36, the result is 40 + 24 +
            // 100 + 50 = 214.
            return 40 + 8 * modificatorsCount + descriptorPropertyDataOffset + propertyDataOffset;
        }
    }
}
