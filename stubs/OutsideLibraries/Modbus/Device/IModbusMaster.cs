// Stand-in for the Modbus master library (Modbus.Device): the reads the library's services make
// through an abstract master.
using System.Threading;
using System.Threading.Tasks;

namespace Modbus.Device
{
    public interface IModbusMaster
    {
        /// <summary>Reads count holding registers from startAddress (function 3).</summary>
        Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort count);

        /// <summary>Reads a whole numbered file, record after record (function 20).</summary>
        Task<byte[]> ReadFileRecordAsync(byte slaveAddress, ushort fileNumber, CancellationToken cancellationToken = default);
    }
}
