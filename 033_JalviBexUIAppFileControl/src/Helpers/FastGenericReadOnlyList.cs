/*
 * Presents a non-generic IList as a typed read-only list without copying it. Indexing casts each
 * element to T, and enumeration goes through the indexer, so it sees the list's current contents.
 */
using System.Collections;
using System.Collections.Generic;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal class FastGenericReadOnlyList<T> : IReadOnlyList<T>
    {
        private readonly IList _wrapped;

        public FastGenericReadOnlyList(IList wrapped)
        {
            _wrapped = wrapped;
        }

        public T this[int index] => (T) _wrapped[index];

        public int Count => _wrapped.Count;

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => _wrapped.GetEnumerator();
    }
}
