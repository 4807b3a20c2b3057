/*
 * A span between two integer points with From strictly below Until. It has value equality and is
 * ordered by From, then Until, which gives CurfewList its sort order. Static set operations cover
 * containment, strict containment, overlap, union and difference, and the instance methods forward
 * to them with this as the left operand. Ends are compared inclusively, so spans that only touch
 * count as intersecting.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace JalviBex.UI.Settings
{
    public class CurfewRange : IComparable<CurfewRange>
    {
        [JsonProperty("from")]
        public int From { get; set; }

        [JsonProperty("until")]
        public int Until { get; set; }

        public CurfewRange(int from, int until)
        {
            // Empty and reversed spans are rejected, so (3600, 3600) throws. The public setters
            // bypass this check.
            if (from >= until)
            {
                throw new ArgumentException("Invalid range: From >= Until");
            }

            From = from;
            Until = until;
        }

        public override string ToString()
        {
            return $"{From}-{Until}";
        }

        #region Equals/GetHashCode

        /// <summary>
        /// Equality uses both ends, matching CompareTo, which returns 0 exactly when both ends are
        /// equal, so the sorted set and hash lookups agree on duplicates.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CurfewRange rhs
                   && From == rhs.From
                   && Until == rhs.Until;
        }

        public override int GetHashCode()
        {
            return (From, Until).GetHashCode();
        }

        #endregion

        #region IComparable implementation
        public int CompareTo(CurfewRange other)
        {
            return CompareTo(this, other);
        }
        #endregion

        #region Methods
        internal bool IsWithin(CurfewRange that) => IsWithin(this, that);
        internal bool IsBetween(CurfewRange that) => IsBetween(this, that);
        internal bool Intersects(CurfewRange that) => Intersects(this, that);
        internal CurfewRange Union(CurfewRange that) => Union(this, that);
        internal IEnumerable<CurfewRange> Complement(CurfewRange that) => Complement(this, that);
        #endregion

        #region Static methods
        internal static bool IsWithin(int value, CurfewRange range)
        {
            return value >= range.From && value <= range.Until;
        }

        internal static bool IsWithin(CurfewRange lhs, CurfewRange rhs)
        {
            return lhs.From >= rhs.From && lhs.Until <= rhs.Until;
        }

        /// <summary>
        /// Strict on both ends: 3600–7200 is between 0–10800, but 0–3600 is not, because the starts
        /// are equal.
        /// </summary>
        internal static bool IsBetween(CurfewRange lhs, CurfewRange rhs)
        {
            return rhs.From < lhs.From && rhs.Until > lhs.Until;
        }

        internal static bool Intersects(CurfewRange lhs, CurfewRange rhs)
        {
            // Tests each end of either span against the other with inclusive bounds, so 0–3600 and
            // 3600–7200 intersect at 3600.
            return IsWithin(lhs.From, rhs)
                || IsWithin(lhs.Until, rhs)
                || IsWithin(rhs.From, lhs)
                || IsWithin(rhs.Until, lhs);
        }

        public static int CompareTo(CurfewRange lhs, CurfewRange rhs)
        {
            if (lhs == null) throw new ArgumentNullException(nameof(lhs));
            if (rhs == null) throw new ArgumentNullException(nameof(rhs));

            // 0–3600 sorts before 0–7200, which sorts before 3600–4000.
            return lhs.From == rhs.From
                   ? lhs.Until.CompareTo(rhs.Until)
                   : lhs.From.CompareTo(rhs.From);
        }

        internal static CurfewRange Union(CurfewRange lhs, CurfewRange rhs)
        {
            if (!Intersects(lhs, rhs))
            {
                throw new ArgumentException("Cannot union ranges");
            }
            // With the intersect check above no gap is spanned; 0–3600 with 3600–7200 gives
            // 0–7200.
            int from = Math.Min(lhs.From, rhs.From);
            int until = Math.Max(lhs.Until, rhs.Until);

            return new CurfewRange(from, until);
        }

        /// <summary>
        /// Returns the parts of lhs not covered by rhs. CurfewList.Remove calls it only with rhs
        /// inside lhs and not equal to it.
        /// </summary>
        internal static IEnumerable<CurfewRange> Complement(CurfewRange lhs, CurfewRange rhs)
        {
            if (!Intersects(lhs, rhs))
            {
                throw new ArgumentException("Cannot complement ranges");
            }
            // rhs strictly inside lhs leaves two pieces: 0–10800 minus 3600–7200 gives 0–3600 and
            // 7200–10800.
            if (IsBetween(rhs, lhs))
            {
                return new []
                {
                    new CurfewRange(lhs.From, rhs.From),
                    new CurfewRange(rhs.Until, lhs.Until)
                };
            }
            var compare = CompareTo(lhs, rhs);
            // When lhs starts earlier it keeps its head: 0–10800 minus 7200–10800 gives 0–7200.
            // When compare is above zero, as for 0–10800 minus 0–3600, the tail 3600–10800 is
            // kept.
            if (compare < 0)
            {
                var from = Math.Min(lhs.From, rhs.From);
                var until = Math.Min(lhs.Until, rhs.From);
                return new[] { new CurfewRange(from, until) };
            }
            if (compare > 0)
            {
                var from = Math.Max(lhs.From, rhs.Until);
                var until = Math.Max(lhs.Until, rhs.Until);
                return new[] { new CurfewRange(from, until) };
            }
            throw new ArgumentException("Cannot complement equal ranges");
        }
        #endregion
    }
}
