using System;
using System.Text;

namespace CommonMxCommunication.Helpers
{
    /// <summary>
    /// Класс, отвечающий за перевод значения параметра в его бинарное представление
    /// </summary>
    internal static class UlongToBinary
    {
        /// <summary>
        /// Конвертация значения в его бинарное представление для дальнейшей записи/чтения битов отдельно (дробные параметры не конвертируются)
        /// </summary>
        /// <param name="value">Значение параметра</param>
        /// <param name="size">Размер значения в байтах</param>
        /// <returns>Значение в виде NNNN NNNN и тд</returns>
        internal static string Convert(ulong value, int size)
        {
            // The cast keeps the bit pattern, so values above long.MaxValue still print as their
            // 64 bits.
            var binaryString = System.Convert.ToString((long)value, 2);
            var builder = new StringBuilder(binaryString);
            var length = size * 8; // кол-во бит в числе
            if (binaryString.Length < length)
            {
                // Pads with leading zeros to size * 8 digits; a longer string is not cut.
                builder.Insert(0, "0", length - binaryString.Length);
            }  
            // Groups from the right so insertions don't shift positions still to visit, e.g. 5
            // with size 1 gives "0000 0101".
            for (var i = builder.Length - 4; i > 0; i -= 4)
            {
                builder.Insert(i, " ");
            }
            return builder.ToString();
        }
    }
}
