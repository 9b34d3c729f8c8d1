/*
 * Protects a byte array for storage in the device. Encrypt wraps the data with zero fill, its
 * original length and a CRC, then DES-encrypts it with an 8-byte key derived from the user
 * password. Decrypt reverses the cipher, cuts the result back to the stored length and checks the
 * CRC. Both directions derive the key by the same rule and use the same fixed 8-byte ASCII IV.
 * When no padding is requested, keys that DES reports as weak or semi-weak go to a BouncyCastle
 * CBC cipher instead of the framework DES.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace CommonMxCommunication.Helpers
{
    /// <summary>
    /// Класс для выполнения зашифровки/дешифровки данных в соответствии с протоколом, а также определения целостности
    /// </summary>
    public static class CryptoHelper
    {
        /// <summary>
        /// Шифрует указанные данные для сохранения в устройстве
        /// </summary>
        public static byte[] Encrypt(byte[] plainData, string userPassword, PaddingMode padding = PaddingMode.None)
        {
            // The CRC covers only the original bytes, not the zero fill, and Decrypt checks it
            // against the same bytes.
            uint crc = CrcGenerator.Compute(0xEDB88320u, uint.MaxValue, plainData);

            var extendedData = plainData.ToList();
            var dataLength = extendedData.Count;
            // Zero fill up to a multiple of 8 bytes aligns the data to the DES block size, which
            // PaddingMode.None needs. Example: 13 bytes grow to 16, then the 8-byte trailer makes
            // 24 bytes, three blocks.
            while (extendedData.Count % 8 != 0) 
            {
                extendedData.Add(0);
            }
            // The trailer is the 4-byte original length followed by the 4-byte CRC, both in
            // BitConverter's machine byte order; Decrypt reads them back from the last 8 bytes.
            extendedData.AddRange(BitConverter.GetBytes(dataLength));
            extendedData.AddRange(BitConverter.GetBytes(crc));

            // A null or empty password maps to DefaultHash instead of being hashed, and Decrypt
            // applies the same rule so both sides get the same key.
            var hashPass = string.IsNullOrEmpty(userPassword) 
                ? DefaultHash 
                : GetKeyHash(userPassword);
            // The ASCII string gives exactly 8 bytes, the DES block size, and serves as the IV in
            // both directions.
            return EncryptToBytes(extendedData.ToArray(), hashPass, Encoding.ASCII.GetBytes("superkey"), padding);
        }

        /// <summary>
        /// Расшифровывает указанные данные
        /// </summary>
        /// <param name="cipherData">Массив основанных байтов</param>
        /// <param name="userPassword">Пароль для расшифровки</param>
        /// <returns>Расшифрованные данные</returns>
        public static byte[] Decrypt(byte[] cipherData, string userPassword, PaddingMode padding = PaddingMode.None)
        {
            var hashPass = string.IsNullOrEmpty(userPassword) 
                ? DefaultHash 
                : GetKeyHash(userPassword);
            var decryptedData = DecryptFromBytes(cipherData, hashPass, Encoding.ASCII.GetBytes("superkey"), padding);

            // The length sits 8 bytes from the end and the CRC in the last 4, as Encrypt wrote
            // them; Take(length) drops the zero fill and the trailer.
            var length = BitConverter.ToInt32(decryptedData.Skip(decryptedData.Length - 8).Take(4).ToArray(), 0);
            var crc = BitConverter.ToUInt32(decryptedData.Skip(decryptedData.Length - 4).ToArray(), 0);
            var unencrypted = decryptedData.Take(length).ToArray();
            // A wrong password or altered cipher text yields different bytes, so the mismatch
            // raises CryptographicException instead of returning them.
            if (CrcGenerator.Compute(0xEDB88320u, uint.MaxValue, unencrypted) != crc)
            {
                throw new CryptographicException();
            }
            return unencrypted;
        }

        /// <summary>
        /// Зашифровывает массив байтов
        /// </summary>
        private static byte[] EncryptToBytes(byte[] plainData, byte[] key, byte[] iv, PaddingMode padding = PaddingMode.None)
        {
            // Empty arrays are rejected with ArgumentNullException, just as null ones are.
            if (plainData is null || plainData.Length == 0)
                throw new ArgumentNullException(nameof(plainData));
            if (key is null || key.Length == 0)
                throw new ArgumentNullException(nameof(key));
            if (iv is null || iv.Length == 0)
                throw new ArgumentNullException(nameof(iv));
            // The BouncyCastle route is taken only without padding, which matches its NoPadding
            // cipher; with any other padding the key goes to the framework DES as it is.
            if (padding == PaddingMode.None && (DES.IsWeakKey(key) || DES.IsSemiWeakKey(key)))
                return TransformWithWeakKey(true, plainData, key, iv);
            byte[] result;

            using (DES sAlg = DES.Create())
            {
                sAlg.Key = key;
                sAlg.IV = iv;
                sAlg.Padding = padding;
                var encryptor = sAlg.CreateEncryptor(sAlg.Key, sAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(plainData, 0, plainData.Length);
                        csEncrypt.FlushFinalBlock();
                        // The bytes are read after FlushFinalBlock and before the CryptoStream is
                        // disposed, so the last block is already in the memory stream.
                        result = msEncrypt.ToArray();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Расшифровывает массив основанных байтов
        /// </summary>
        /// <param name="cipherData">Массив основанных байтов</param>
        /// <param name="key">Ключ шифрования</param>
        /// <param name="padding">Режим заполнения</param>
        /// <param name="iv">Вектор инициализации</param>
        /// <returns>Расшифрованные данные</returns>
        private static byte[] DecryptFromBytes(byte[] cipherData, byte[] key, byte[] iv, PaddingMode padding = PaddingMode.None)
        {
            if (cipherData is null || cipherData.Length == 0)
                throw new ArgumentNullException(nameof(cipherData));
            if (key is null || key.Length == 0)
                throw new ArgumentNullException(nameof(key));
            if (iv is null || iv.Length == 0)
                throw new ArgumentNullException(nameof(iv));
            // Uses the same key routing as EncryptToBytes, so data encrypted through BouncyCastle
            // is also decrypted through it.
            if (padding == PaddingMode.None && (DES.IsWeakKey(key) || DES.IsSemiWeakKey(key)))
                return TransformWithWeakKey(false, cipherData, key, iv);
            // Объект DES с указанными ключом и вектором инициализации
            using (DES sAlg = DES.Create())
            {
                sAlg.Key = key;
                sAlg.IV = iv;
                sAlg.Padding = padding;
                var decryptor = sAlg.CreateDecryptor(sAlg.Key, sAlg.IV);
                using (var msDecrypt = new MemoryStream())
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(cipherData, 0, cipherData.Length);
                        csDecrypt.FlushFinalBlock();
                        // With PaddingMode.None the output is as long as the cipher text, which
                        // lets Decrypt find the trailer by counting from the end.
                        return msDecrypt.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// DES in CBC mode without padding for a weak key, such as the all-zero key of an empty
        /// password: the framework's DES refuses weak keys, BouncyCastle's takes them.
        /// </summary>
        private static byte[] TransformWithWeakKey(bool forEncryption, byte[] data, byte[] key, byte[] iv)
        {
            // The cipher name selects DES in CBC mode without padding, so the data length must
            // already be a multiple of 8; DoFinal processes all of it in one call.
            var cipher = CipherUtilities.GetCipher("DES/CBC/NoPadding");
            cipher.Init(forEncryption, new ParametersWithIV(new KeyParameter(key), iv));
            return cipher.DoFinal(data);
        }

        /// <summary>
        /// Метод генерации хэша из пароля пользователя
        /// </summary>
        private static byte[] GetKeyHash(string userPassword)
        {
            // Bytes at even positions feed hash1 and bytes at odd positions feed hash2; each step
            // adds the byte, then subtracts the sum rotated left by 13 bits, all modulo 2^32.
            uint hash1 = 0, hash2 = 0;
            // Code page 1251 maps the password to one byte per character, so the key depends on
            // that encoding of the text.
            byte[] passArr = Encoding.GetEncoding(1251).GetBytes(userPassword);
            for (int i = 0; i < passArr.Length; i++)
            {
                hash1 += passArr[i];
                hash1 = unchecked(hash1 - ((hash1 << 13) | (hash1 >> 19)));
                // The extra increment moves on to the odd byte; the break ends the loop for an odd
                // byte count, so hash2 then gets one step fewer than hash1.
                i++;
                if (i >= passArr.Length)
                {
                    break;
                }
                hash2 += passArr[i];
                hash2 = unchecked(hash2 - ((hash2 << 13) | (hash2 >> 19)));
            }
            // The key is hash1's 4 bytes followed by hash2's 4 bytes. Example: password "A" (byte
            // 65) gives hash1 = 65 - (65 << 13) = 0xFFF7E041 after wrap-around, while hash2 stays
            // 0.
            return (new List<byte>(BitConverter.GetBytes(hash1))).Concat(BitConverter.GetBytes(hash2)).ToArray();
        }
        /// <summary>
        ///  Ключ по умолчанию, когда в конфигуратре указывается пустая строка в качестве пароля
        /// </summary>
        private static readonly byte[] DefaultHash = { 0, 0, 0, 0, 0, 0, 0, 0 };
    }
}
