/*
 * Two sequences are equal when both are null or both hold the same elements in the same order.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommonMxCommunication.Helpers
{
    internal sealed class ArrayEqualityComparer : IEqualityComparer<IEnumerable<int>>
    {
        public bool Equals(IEnumerable<int> x, IEnumerable<int> y)
        {
            if (x == null && y == null)
                return true;
            if (x != null && y != null)
                return x.SequenceEqual(y);
            return false;
        }

        public int GetHashCode(IEnumerable<int> obj)
        {
            // The hash is the element count, so equal sequences always share it; a null argument
            // throws.
            return obj.Count();
        }
    }
}
