// Stand-in for the Modbus master library (Modbus.Extensions.Enron): writing a file whose content
// the caller has already encrypted for the device (password, reboot, restart and firmware files).
using System;
using System.Threading.Tasks;
using Modbus.Device;

namespace Modbus.Extensions.Enron
{
    public static class ModbusMasterFileExtensions
    {
        /// <summary>
        /// Writes the encrypted bytes as file fileNumber, record after record (function 21);
        /// progress, when given, gets the percentage written after each record.
        /// </summary>
        public static Task WriteCryptedFileAsync(this ModbusMaster master, byte slaveAddress, ushort fileNumber, byte[] data, Action<int> progress = null)
        {
            if (master == null)
                throw new ArgumentNullException(nameof(master));
            return master.WriteFileAsync(slaveAddress, fileNumber, data, progress);
        }
    }
}
