/*
 * Empties the collection and refills it from the sequence in order, so holders of this same
 * instance see the new contents.
 */
using System.Collections.Generic;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal static class CollectionExtensions
    {
        public static void ReplaceRange<T>(this ICollection<T> collection,
                                           IEnumerable<T> newItems)
        {
            collection.Clear();
            foreach (var item in newItems)
            {
                collection.Add(item);
            }
        }
    }
}
