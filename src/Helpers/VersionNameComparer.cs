using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CommonMxCommunication.Helpers
{
    /// <summary>
    /// Orders version folder names and version keys ("MX210.9.0", "10.0") by their numbers, so that
    /// version 10 sorts after version 9.
    /// </summary>
    internal sealed class VersionNameComparer : IComparer<string>
    {
        internal static readonly VersionNameComparer Instance = new VersionNameComparer();

        /// <summary>
        /// Every run of digits is padded with zeros to one width, so that the ordinal order of the
        /// padded texts is the numeric order.
        /// </summary>
        public int Compare(string x, string y) => string.CompareOrdinal(Pad(x), Pad(y));

        private static string Pad(string name) => Regex.Replace(name, @"\d+", digits => digits.Value.PadLeft(10, '0'));
    }
}
