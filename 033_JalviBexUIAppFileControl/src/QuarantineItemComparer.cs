/*
 * Treats two quarantine items as equal when their Id values match, ignoring every other field. The
 * hash uses Id alone, so it stays consistent with Equals. Both arguments are dereferenced
 * directly.
 */
using System.Collections.Generic;
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal class QuarantineItemComparer : IEqualityComparer<QuarantineItem>
    {
        public static readonly IEqualityComparer<QuarantineItem> Instance = new QuarantineItemComparer();

        public bool Equals(QuarantineItem item1, QuarantineItem item2)
        {
            return item1.Id == item2.Id;
        }

        public int GetHashCode(QuarantineItem item)
        {
            return item.Id.GetHashCode();
        }
    }
}
