// Stand-in for the Modbus master library (Modbus.Utility): Modbus puts 16-bit values on the wire
// high byte first; these turn register values into wire bytes and back.
using System;

namespace Modbus.Utility
{
    public static class ModbusUtility
    {
        /// <summary>Writes the value high byte first at the offset.</summary>
        public static void WriteUInt16(byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        /// <summary>Reads a value stored high byte first at the offset.</summary>
        public static ushort ReadUInt16(byte[] buffer, int offset)
        {
            return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
        }

        /// <summary>The registers as wire bytes, each one high byte first.</summary>
        public static byte[] NetworkBytes(ushort[] registers)
        {
            var bytes = new byte[registers.Length * 2];
            for (var i = 0; i < registers.Length; i++)
                WriteUInt16(bytes, i * 2, registers[i]);
            return bytes;
        }

        /// <summary>Registers read from wire bytes, each one high byte first.</summary>
        public static ushort[] NetworkRegisters(byte[] buffer, int offset, int count)
        {
            if (offset + count * 2 > buffer.Length)
                throw new ArgumentException("The buffer is shorter than the registers it should hold.");
            var registers = new ushort[count];
            for (var i = 0; i < count; i++)
                registers[i] = ReadUInt16(buffer, offset + i * 2);
            return registers;
        }
    }
}
