/*
 * Keeps one day's curfew as a set of ranges sorted by CurfewRange ordering. Add merges a new range
 * with every range it touches. Remove cuts a range out of any stored range that contains it.
 * IsAllowed tests containment. Add and Remove hide the SortedSet methods rather than override
 * them, so the merging and splitting happen only when they are called through a CurfewList
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.UI.Settings
{
    public class CurfewList : SortedSet<CurfewRange>
    {
        public bool IsAllowed(CurfewRange range)
        {
            // A range counts as blocked only when it lies wholly inside one stored range. With
            // 3600–10800 stored, 3600–7200 is blocked but 1800–5400 is allowed.
            return !this.Any(x => range.IsWithin(x));
        }

        public void Update(CurfewRange range, bool allowed)
        {
            if (allowed)
            {
                Remove(range);
            }
            else
            {
                Add(range);
            }
        }

        public void Add(CurfewRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            // Touching ranges merge too: with 0–3600 and 7200–10800 stored, adding 3600–7200
            // unions all three into 0–10800. The matches are copied to a list because the set
            // changes inside the loop.
            List<CurfewRange> overlaps = this
                    .Where(x => range.Intersects(x))
                    .ToList();

            foreach (var overlap in overlaps)
            {
                range = range.Union(overlap);
                base.Remove(overlap);
            }

            base.Add(range);
        }

        public void Remove(CurfewRange range)
        {
            List<CurfewRange> overlaps = this
                    .Where(x => range.IsWithin(x))
                    .ToList();

            foreach (var overlap in overlaps)
            {
                // Removing 3600–7200 from a stored 0–10800 puts back 0–3600 and 7200–10800. An
                // exact match is only dropped, since Complement would throw on equal ranges.
                if (!overlap.Equals(range))
                {
                    // Un-curfew each overlap
                    foreach (var complement in overlap.Complement(range))
                    {
                        base.Add(complement);
                    }
                }

                // Remove curfew if overlap matches removable range
                base.Remove(overlap);
            }
        }
    }
}
