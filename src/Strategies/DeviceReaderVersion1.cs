/*
 * Reads a version-1 device program. The offset strategy maps container ids to offsets, the
 * container with id 2 is cut out as the storage container, and the configuration strategy reads
 * the storage container's version from those bytes. GetMxRawDevice must run first, because the
 * other members rely on the lookup it stores.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Interfaces;
using CommonMxCommunication.Interfaces.Auxiliary;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Strategies
{
    /// <summary>
    /// Stateful: the container ids rely on _containers set by the last GetMxRawDevice call, so one
    /// instance must not be shared between programs read at once.
    /// </summary>
    internal class DeviceReaderVersion1 : IDeviceProgramReaderStrategy
    {
        private readonly IContainerStrategy _offsetContainersStrategy;
        private readonly IConfigurationContainerStrategy _configurationContainerStrategy;
        private ILookup<int, int> _containers;

        private const int StorageContainerId = 2;

        public DeviceReaderVersion1(IContainerStrategy offsetContainersStrategy, IConfigurationContainerStrategy configurationContainerStrategy)
        {
            _offsetContainersStrategy = offsetContainersStrategy;
            _configurationContainerStrategy = configurationContainerStrategy;
        }

        public MxRawDevice GetMxRawDevice(byte[] workingProgram)
        {
            // Replaces the lookup left by any earlier call.
            _containers = _offsetContainersStrategy.ContainersOffsets(workingProgram);

            return new MxRawDevice(workingProgram, GetStorageContainer(workingProgram), GetProgramContainersIds());
        }


        public int ReadStorageContainerVersion(byte[] storageContainer)
        {
            // Returns the value under key 2 of the configuration read from the given storage
            // bytes.
            return _configurationContainerStrategy.ReadConfiguration(storageContainer)[StorageContainerId];
        }

        private byte[] GetStorageContainer(byte[] workingProgram)
        {
            // When several offsets share id 2, only the first is used; if the id is absent,
            // ArgumentException is thrown.
            if (_containers.Contains(StorageContainerId))
                return _offsetContainersStrategy.GetContainer(workingProgram, _containers[StorageContainerId].First());

            throw new ArgumentException(Resources.ConfigurationProtocol_ContainerWasNotFoundError);
        }

        private IEnumerable<int> GetProgramContainersIds()
        {
            // A deferred query over the lookup current at this call, yielding each container id
            // once.
            return _containers.Select(container => container.Key);
        }
    }
}
