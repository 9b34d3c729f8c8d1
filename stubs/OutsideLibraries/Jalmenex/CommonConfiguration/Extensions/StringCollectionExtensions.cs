// Stand-in for the maker's configuration helpers (Jalmenex.CommonConfiguration.Extensions):
// extensions on collections of strings.
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Jalmenex.CommonConfiguration.Extensions
{
    public static class StringCollectionExtensions
    {
        /// <summary>
        /// MD5 of the strings joined in their order (UTF-8, a null string counts as empty), as 32
        /// lower-case hex digits.
        /// </summary>
        public static string CalculateStringCollectionHashMd5(this IEnumerable<string> strings)
        {
            var joined = new StringBuilder();
            if (strings != null)
            {
                foreach (var value in strings)
                    joined.Append(value);
            }

            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(joined.ToString()));
                var hex = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
