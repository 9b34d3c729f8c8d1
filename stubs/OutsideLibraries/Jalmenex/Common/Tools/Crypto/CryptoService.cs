// Stand-in for the maker's crypto tool (Jalmenex.Common.Tools.Crypto): the hash kept for a
// device's password instead of the password itself.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Jalmenex.Common.Tools.Crypto
{
    public class CryptoService
    {
        /// <summary>SHA-256 of the UTF-8 bytes of the text.</summary>
        public byte[] GenerateHash(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }
}
