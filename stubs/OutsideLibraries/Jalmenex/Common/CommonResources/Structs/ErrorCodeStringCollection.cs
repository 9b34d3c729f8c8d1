// Stand-in for the maker's common resources (Jalmenex.Common.CommonResources.Structs): the texts
// of the error codes a device puts in a float value instead of a number (codes 0xF0..0xFF, the
// ones listed by the project's ErrorCodeResources: 240 and 246..255).
using System.Collections.Generic;
using System.Linq;
using Jalmenex.Common.CommonResources.Properties;

namespace Jalmenex.Common.CommonResources.Structs
{
    public static class ErrorCodeStringCollection
    {
        private static readonly int[] KnownCodes = new[] { 240 }.Concat(Enumerable.Range(246, 10)).ToArray();

        /// <summary>Error code to its text; a new dictionary on every call.</summary>
        public static IDictionary<int, string> Strings =>
            KnownCodes.ToDictionary(code => code, code => string.Format(Resources.DeviceErrorCode, code));
    }
}
