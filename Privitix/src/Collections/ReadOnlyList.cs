using System;
using System.Collections;
using System.Collections.Generic;

namespace Privitix.Collections
{
    /// <summary>
    /// Read-only list over a copy of the given items, so later changes to the source do not show
    /// through.
    /// </summary>
    public class ReadOnlyList<T> : IReadOnlyList<T>
    {
        private readonly List<T> m_list;

        public ReadOnlyList(IEnumerable<T> items)
        {
            // Throws ArgumentNullException for null items. Only the list is copied: reference-type
            // items are shared with the source.
            m_list = new List<T>(items);
        }

        public bool Exists(Predicate<T> match)
        {
            return m_list.Exists(match);
        }

        public T Find(Predicate<T> match)
        {
            return m_list.Find(match);
        }

        public ReadOnlyList<T> FindAll(Predicate<T> match)
        {
            // The result is a new copy. Sorting it does not reorder this list.
            return new ReadOnlyList<T>(m_list.FindAll(match));
        }

        public void Sort(Comparison<T> comparison)
        {
            // Reorders this instance in place, for every holder of it. An enumeration running at
            // the time throws InvalidOperationException on its next step.
            m_list.Sort(comparison);
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        public T this[int index]
        {
            get { return m_list[index]; }
        }

        public bool Contains(T value)
        {
            return m_list.Contains(value);
        }

        public void CopyTo(T[] array, int index)
        {
            m_list.CopyTo(array, index);
        }

        public int IndexOf(T value)
        {
            return m_list.IndexOf(value);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_list.GetEnumerator();
        }
    }
}
