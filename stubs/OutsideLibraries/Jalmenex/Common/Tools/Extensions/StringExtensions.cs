// Stand-in for the maker's common tools (Jalmenex.Common.Tools.Extensions): string helpers.
using System.Collections.Generic;

namespace Jalmenex.Common.Tools.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Replaces every occurrence of each of the old values with the new value.</summary>
        public static string ReplaceAll(this string value, IEnumerable<string> oldValues, string newValue)
        {
            if (value == null || oldValues == null)
                return value;
            foreach (var oldValue in oldValues)
            {
                if (!string.IsNullOrEmpty(oldValue))
                    value = value.Replace(oldValue, newValue ?? string.Empty);
            }
            return value;
        }
    }
}
