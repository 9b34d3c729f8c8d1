namespace CommonMxCommunication.Helpers
{
    /// <summary>
    /// Reflected CRC-32. With polynomial 0xEDB88320 and seed 0xFFFFFFFF it is the common CRC-32
    /// (the bytes of "123456789" give 0xCBF43926).
    /// </summary>
    public static class CrcGenerator
    {
        public static uint Compute(uint polynomial, uint seed, byte[] data)
        {
            var crc = seed;
            foreach (var octet in data)
            {
                crc ^= octet;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ polynomial : crc >> 1;
                }
            }

            return ~crc;
        }
    }
}
