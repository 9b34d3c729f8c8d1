using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace CommonMxCommunication.Helpers
{
    public static class ArraysHelpers
    {
        /// <summary> Копирует массив байт в структуру </summary>
        /// <typeparam name="T">Тип структуры</typeparam>
        /// <param name="bytes">Массив байт</param>
        /// <returns>Структура</returns>
        public static T ByteArrayToStructure<T>(byte[] bytes) where T:struct
        {
            // Pinning stops the GC from moving the array while PtrToStructure reads from its
            // address; bytes must hold at least Marshal.SizeOf(T) bytes.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var structure = (T) Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof (T));
            handle.Free();
            return structure;
        }

        /// <summary>
        /// Метод преобразует входную строку в массив байтов
        /// </summary>
        /// <param name="hex">Входная строка</param>
        public static byte[] StringToByteArray(this string hex)
        {
            // Takes two hex digits per byte, e.g. "0A1F" gives {0x0A, 0x1F}; with an odd length,
            // Substring throws at the last digit.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }
    }
}
