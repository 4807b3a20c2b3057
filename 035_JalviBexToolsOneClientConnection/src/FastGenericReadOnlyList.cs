/*
 * Presents a non-generic IList as an IReadOnlyList<T> by casting each element on access, without
 * copying. An element that is not a T throws InvalidCastException when read through the indexer or
 * the generic enumerator.
 */
using System.Collections;
using System.Collections.Generic;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    internal class FastGenericReadOnlyList<T> : IReadOnlyList<T>
    {
        private readonly IList _wrapped;

        public FastGenericReadOnlyList(IList wrapped)
        {
            _wrapped = wrapped;
        }

        public T this[int index] => (T)_wrapped[index];

        public int Count => _wrapped.Count;

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        /// <summary>
        /// Returns the wrapped list's own enumerator, so no cast to T happens here.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _wrapped.GetEnumerator();
        }
    }
}
