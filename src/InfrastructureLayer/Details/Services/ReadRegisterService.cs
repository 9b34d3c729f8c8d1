/*
 * Reads a run of holding registers from one Modbus slave and decodes them as text in code page
 * 1251.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommonMxCommunication.ApplicationLayer.Interfaces;
using Modbus.Device;

namespace CommonMxCommunication.InfrastructureLayer.Details.Services
{
    public sealed class ReadRegisterService : IReadRegisterService
    {
        private const int CodePage = 1251;
        private readonly IModbusMaster _modbusMaster;
        private readonly byte _slaveAddress;

        public ReadRegisterService(IModbusMaster modbusMaster, byte slaveAddress)
        {
            _modbusMaster = modbusMaster ?? throw new ArgumentNullException(nameof(modbusMaster));
            _slaveAddress = slaveAddress;
        }

        public async Task<string> ReadAsync(ushort registerAddress, ushort length)
        {
            var registers = await _modbusMaster.ReadHoldingRegistersAsync(_slaveAddress, registerAddress, length);
            // Each register becomes two bytes in machine byte order, and zero bytes are dropped
            // wherever they occur. On a little-endian machine, register 0x4241 yields 0x41 then
            // 0x42, which decodes as "AB". TrimEnd then strips trailing whitespace.
            var bytes = registers
                .SelectMany(register => BitConverter.GetBytes(register))
                .Where(value => value != 0)
                .ToArray();
            return Encoding.GetEncoding(CodePage).GetString(bytes).TrimEnd();
        }
    }
}
