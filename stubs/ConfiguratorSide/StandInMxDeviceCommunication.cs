// Stand-in for the configurator application's concrete MxDeviceCommunication: the link to one MX
// device that the application hands to this library. It reaches a stand-in device through the
// Modbus master stand-in (a Modbus TCP link in the real application) and holds the device's raw
// channel for the traffic sniffer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CommonMxCommunication;
using CommonMxCommunication.ApplicationLayer.Services;
using CommonMxCommunication.Communications;
using CommonMxCommunication.InfrastructureLayer.Details.Services;
using ConfiguratorSide.DeviceStandIn;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.ProjectClasses;
using Modbus.Device;
using Attribute = Configurer.CommonObjects.ConfigurationClasses.Attribute;

namespace ConfiguratorSide
{
    [DataContract(IsReference = true)]
    public class StandInMxDeviceCommunication : MxDeviceCommunication
    {
        [DataMember]
        private string _host;
        [DataMember]
        private int _port;

        private StandInDevice _device;
        private ModbusMaster _master;
        private bool _isLocked;

        public StandInMxDeviceCommunication(StandInDevice device, bool areServicesAvailable = true)
            : base(device.SlaveAddress, device.Host, device.Port.ToString(), areServicesAvailable: areServicesAvailable)
        {
            _device = device;
            _host = device.Host;
            _port = device.Port;
        }

        /// <summary>The device at the other end; after loading from a file, the device now at the same address.</summary>
        public StandInDevice StandIn => _device ?? (_device = StandInDevice.AtAddress(Address));

        public override ICommunicationSettings GetCommunicationSettings() => new TcpCommunicationSettings(_host, _port);

        protected override MxDeviceCommunication CopyBaseCommunication() => new StandInMxDeviceCommunication(StandIn);

        public override Task<ModbusMaster> GetModbusMaster()
        {
            if (_isLocked)
                return Task.FromException<ModbusMaster>(new InvalidOperationException($"The link to {Address} is held for raw exchange."));
            if (StandIn == null)
                return Task.FromException<ModbusMaster>(new InvalidOperationException($"No device is at {Address}."));
            if (_master == null)
                _master = new ModbusMaster(StandIn);
            // The time-outs follow the library's setting, which may change between calls.
            _master.Transport.ReadTimeout = DeviceModbusConnection.ModbusReadTimeout;
            _master.Transport.WriteTimeout = DeviceModbusConnection.ModbusWriteTimeout;
            return Task.FromResult(_master);
        }

        /// <summary>The master is kept for the next call; there is nothing to close.</summary>
        public override void ReleaseModbusMaster()
        {
        }

        public override async Task<Device> RereadDevice(string password, CancellationToken cancellationToken)
        {
            var master = await GetModbusMaster();
            try
            {
                var device = await new DeviceModbusConnection(master, ModbusAddress)
                    .ReadConfigurationAsync(this, password, new List<AdditionalStatus>(), cancellationToken);
                CurrentDevice = device;
                return device;
            }
            finally
            {
                ReleaseModbusMaster();
            }
        }

        /// <summary>True when the device answers a read of its name.</summary>
        public override async Task<bool> Ping(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var master = await GetModbusMaster();
                try
                {
                    await new ReadDeviceInfoParametersService(new ReadRegisterService(master, ModbusAddress)).ReadDeviceNameAsync();
                    return true;
                }
                finally
                {
                    ReleaseModbusMaster();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override async Task<ReadWriteResult> UpdateParameters(IEnumerable<Parameter> parameters)
        {
            var master = await GetModbusMaster();
            try
            {
                return await UpdateModbusParameters(master, ModbusAddress, parameters);
            }
            finally
            {
                ReleaseModbusMaster();
            }
        }

        public override async Task<ReadWriteResult> WriteParameters(IEnumerable<Parameter> parameters)
        {
            var master = await GetModbusMaster();
            try
            {
                return await WriteModbusParameters(master, ModbusAddress, parameters);
            }
            finally
            {
                ReleaseModbusMaster();
            }
        }

        public override async Task<Dictionary<Parameter, object>> ReadParametersValues(IEnumerable<Parameter> parameters)
        {
            var master = await GetModbusMaster();
            try
            {
                return await ReadModbusParametersValues(master, ModbusAddress, parameters);
            }
            finally
            {
                ReleaseModbusMaster();
            }
        }

        #region Attributes

        // The attributes of an MX parameter (default value, minimum, maximum, unit) are part of
        // the device's program, read with the configuration; the device has no registers for them.

        public override Task<ReadWriteResult> WriteAttributes(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes) =>
            Task.FromResult(new ReadWriteResult(Enumerable.Empty<Parameter>(), parametersWithAttributes,
                ReadWriteStatus.ReadFailedStatus, "The device's attributes are part of its program and cannot be written."));

        public override Task<ReadWriteResult> UpdateAttributes(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes) =>
            Task.FromResult(new ReadWriteResult(parametersWithAttributes));

        public override Task<Dictionary<Attribute, object>> ReadAttributesValues(IEnumerable<Attribute> attributes, IEnumerable<Parameter> parametersWithAttributes) =>
            Task.FromResult(attributes.ToDictionary(attribute => attribute, attribute => attribute.Value));

        #endregion

        #region Raw channel (sniffer)

        public override Task LockConnection()
        {
            _isLocked = true;
            return Task.CompletedTask;
        }

        public override void ReleaseConnection()
        {
            _isLocked = false;
        }

        public override Task WriteDataAsync(byte[] message)
        {
            CheckLocked();
            StandIn.ReceiveRaw(message);
            return Task.CompletedTask;
        }

        /// <summary>Whatever the device has sent so far (possibly nothing).</summary>
        public override Task<byte[]> ReadDataAsync()
        {
            CheckLocked();
            return Task.FromResult(StandIn.TakeRaw(int.MaxValue));
        }

        /// <summary>Exactly count bytes; TimeoutException when they do not come within the read time-out.</summary>
        public override async Task<byte[]> ReadDataAsync(int count)
        {
            CheckLocked();
            var deadline = DateTime.UtcNow.AddMilliseconds(DeviceModbusConnection.ModbusReadTimeout);
            var bytes = new List<byte>();
            while (true)
            {
                bytes.AddRange(StandIn.TakeRaw(count - bytes.Count));
                if (bytes.Count == count)
                    return bytes.ToArray();
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"{bytes.Count} of {count} bytes came from {Address}.");
                await Task.Delay(10);
            }
        }

        private void CheckLocked()
        {
            if (!_isLocked || StandIn == null)
                throw new InvalidOperationException($"The link to {Address} is not held for raw exchange.");
        }

        #endregion
    }
}
