using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonMxCommunication.ExtensionMethods
{
    /// <summary>
    /// Packs value bytes into Modbus holding registers and back. Each register holds two bytes,
    /// the first in its low half, so a little-endian value keeps its order across registers.
    /// </summary>
    public static class ModbusRegistersExtensions
    {
        /// <summary>
        /// An odd byte count is padded with a zero byte: {0x34, 0x12, 0x56} gives {0x1234, 0x0056}.
        /// </summary>
        public static ushort[] ToModbusUshorts(this byte[] bytes)
        {
            var registers = new ushort[(bytes.Length + 1) / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                registers[i / 2] |= (ushort)(bytes[i] << (i % 2 * 8));
            }

            return registers;
        }

        public static byte[] FromModbusUshorts(this IEnumerable<ushort> registers)
        {
            return registers.SelectMany(register => BitConverter.GetBytes(register)).ToArray();
        }
    }
}
