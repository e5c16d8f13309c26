using System;
using System.Collections.Generic;

namespace Privitix.Collections
{
    /// <summary>
    /// A list that can be searched and read but not modified.
    /// </summary>
    public interface IReadOnlyList<T> : IEnumerable<T>
    {
        /// <summary>
        /// Search methods take Predicate delegates, and FindAll returns a new ReadOnlyList.
        /// </summary>
        bool Exists(Predicate<T> match);

        T Find(Predicate<T> match);

        ReadOnlyList<T> FindAll(Predicate<T> match);

        /// <summary>
        /// Sorts the items in place, although the list cannot be modified otherwise.
        /// </summary>
        void Sort(Comparison<T> comparison);

        int Count
        {
            get;
        }

        /// <summary>
        /// Index access is read-only.
        /// </summary>
        T this[int index]
        {
            get;
        }

        bool Contains(T value);

        void CopyTo(T[] array, int index);

        int IndexOf(T value);
    }
}
