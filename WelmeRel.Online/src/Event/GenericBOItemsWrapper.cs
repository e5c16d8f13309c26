/*
 * Presents a live, filtered IList<T> view over a shared List<U> that may hold elements of several
 * types derived from U, and exposes only the elements that are T. No items are copied into the
 * wrapper. Every read rebuilds the filtered list with GetSubClassItems. Every write maps a
 * position in that filtered view back to a position in the shared list and changes the shared list
 * directly, so other holders of that list see the change at once. Adding, inserting or assigning
 * an item whose IsMarkedForRemoval is set throws ArgumentException. Most members exist twice, once
 * public and once as an explicit interface implementation; calls through an IList<T>,
 * ICollection<T> or IEnumerable<T> reference reach the explicit copies, so the two copies must be
 * kept in step.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Wraps A Collection of base class objects into a collection of objects inherited from the base class.
    /// </summary>
    /// <typeparam name="T">The subclass type</typeparam>
    /// <typeparam name="U">The base class</typeparam>
    public class GenericBOItemsWrapper<T, U> : IList<T> where T : Privitix.DAO.BOItem, U
    {

        /// <summary>
        /// The shared list passed to the constructor. It is held by reference and is the only
        /// storage, so its order defines the order of the view.
        /// </summary>
        List<U> m_lstBOBaseClass;

        public GenericBOItemsWrapper(List<U> lstBOBaseClass)
        {
            // No null check is made here; a null list fails on the first member that reads it.
            m_lstBOBaseClass = lstBOBaseClass;
        }

        #region - IList<T> Members -

        /// <summary>
        /// Implementation of a method in IList<T>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(T item)
        {
            int iIndex = -1;

            // A view index counts T elements only. For a shared list [a:T, b:U, c:T] the view is
            // [a, c], so c has view index 1 although it sits at 2 in the shared list.
            List<T> lstBaseClass = GetSubClassItems();
            for (int i = 0; i < lstBaseClass.Count; i++)
            {
                // Matching uses the element's Equals, so an overridden Equals decides identity and
                // the first match wins; -1 is kept when nothing matches.
                if (lstBaseClass[i].Equals(item))
                {
                    iIndex = i;
                    break;
                }
            }

            return iIndex;
        }

        /// <summary>
        /// Implementation of a method in IList<T>
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, T item)
        {
            // This check runs before the index test, so a removed item is refused even with a
            // valid index; a null item throws NullReferenceException here.
            if (item.IsMarkedForRemoval)
                throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");

            List<T> lstBaseClass = GetSubClassItems();

            // The index may equal Count, which means append, as IList<T>.Insert allows.
            if (index < 0 || index > lstBaseClass.Count)
                throw new ArgumentOutOfRangeException();

            // Appending goes to the very end of the shared list, after any trailing non-T
            // elements. With view [a, c] over [a, b, c, d:U], Insert(2, x) gives [a, b, c, d, x].
            if (index == lstBaseClass.Count)
            {
                m_lstBOBaseClass.Add(item);
                return;
            }

            // Otherwise the new item goes just before the T element now at that view index. With
            // [a, b, c], Insert(1, x) finds c at shared index 2 and yields [a, b, x, c], so x
            // becomes view index 1. List.IndexOf uses Equals, so an equal element earlier in the
            // shared list would take the insert instead.
            int idxInBase = m_lstBOBaseClass.IndexOf(lstBaseClass[index]);
            
            m_lstBOBaseClass.Insert(idxInBase, item);
        }

        /// <summary>
        /// Implementation of a method in IList<T>
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            // Maps the view index to a shared index the same way Insert does and removes only that
            // one element; the non-T elements keep their relative order.
            List<T> lstBaseClass = GetSubClassItems();

            if (index < 0 || index > lstBaseClass.Count)
                throw new ArgumentOutOfRangeException();

            int idxInBase = m_lstBOBaseClass.IndexOf(lstBaseClass[index]);

            m_lstBOBaseClass.RemoveAt(idxInBase);
        }

        /// <summary>
        /// Implementation of a property in IList<T>
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public T this[int index]
        {
            get
            {
                List<T> lstBaseClass = GetSubClassItems();

                // Reads outside 0..Count-1 throw IndexOutOfRangeException rather than the
                // ArgumentOutOfRangeException that List<T> uses.
                if (index < 0 || lstBaseClass.Count <= index)
                    throw new IndexOutOfRangeException();

                T item = lstBaseClass[index];

                return item;
            }
            set
            {
                if (value.IsMarkedForRemoval)
                    throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");

                List<T> lstBaseClass = GetSubClassItems();

                if (index < 0 || lstBaseClass.Count <= index)
                    throw new IndexOutOfRangeException();
                
                // Assignment replaces the element in place in the shared list, so the new value
                // takes the old one's position among the non-T elements.
                int idxInBase = m_lstBOBaseClass.IndexOf(lstBaseClass[index]);

                m_lstBOBaseClass[idxInBase] = value;
            }
        }
        #endregion

        #region - ICollection<T> Members -

        /// <summary>
        /// Implementation of a method in ICollection<T>
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            if (item.IsMarkedForRemoval)
                throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");

            // The item is appended to the end of the shared list, so it becomes the last element
            // of the view.
            m_lstBOBaseClass.Add(item);
        }

        /// <summary>
        /// Implementation of a method in ICollection<T>
        /// </summary>
        public void Clear()
        {
            // Removes only the T elements; elements of other U types stay in the shared list in
            // their order.
            m_lstBOBaseClass.RemoveAll(delegate(U baseClass) { return baseClass is T; });
        }

        /// <summary>
        /// Implementation of a method in ICollection<T>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(T item)
        {
            return GetSubClassItems().Contains(item);
        }

        /// <summary>
        /// Implementation of a method in ICollection<T>
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException();

            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException();

            List<T> lstBaseClass = GetSubClassItems();
            
            // Space check example: with an array of length 5, arrayIndex 3 and 3 view items, 3 > 5
            // - 3 throws ArgumentException before anything is written.
            if (lstBaseClass.Count > array.Length - arrayIndex)
                throw new ArgumentException();

            for (int i = 0; i < lstBaseClass.Count; i++)
            {
                array[arrayIndex] = lstBaseClass[i]; ;
                arrayIndex++;
            }
        }

        /// <summary>
        /// Implementation of a property in ICollection<T>
        /// </summary>
        public int Count
        {
            get 
            {
                // Count rebuilds the filtered list, so each call walks the whole shared list.
                List<T> lstBaseClass = GetSubClassItems();
                return lstBaseClass.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Implementation of a method in ICollection<T>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(T item)
        {
            bool bRemoved = false;
            // The loop runs over a snapshot from GetSubClassItems, so removing from the shared
            // list inside it does not disturb the enumeration. The loop also stops at the first
            // match.
            foreach (T baseClass in GetSubClassItems())
            {
                if (baseClass.Equals(item))
                {
                    // List.Remove deletes the first shared element equal to baseClass and returns
                    // false only if nothing matched.
                    bRemoved = m_lstBOBaseClass.Remove(baseClass);
                    break;
                }
            }

            return bRemoved;
        }
        #endregion

        #region - IEnumerable<T> Members -

        /// <summary>
        /// Enumerates the shared list itself lazily rather than a snapshot, so changing the shared
        /// list during enumeration makes List&lt;T&gt;'s enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (U baseClass in m_lstBOBaseClass)
            {
                if (baseClass is T)
                    yield return (T)baseClass;
            }
        }

        /// <summary>
        /// Non-generic enumeration applies the same lazy `is T` filter.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (U baseClass in m_lstBOBaseClass)
            {
                if (baseClass is T)
                    yield return (T)baseClass;
            }
        }

        #endregion

        #region - IList<T> Explicit Members -
        
        /// <summary>
        /// This copy is reached when the wrapper is used through an IList&lt;T&gt; reference. Its
        /// logic matches the public IndexOf and must change together with it.
        /// </summary>
        int System.Collections.Generic.IList<T>.IndexOf(T item)
        {
            int iIndex = -1;

            List<T> lstBaseClass = GetSubClassItems();
            for (int i = 0; i < lstBaseClass.Count; i++)
            {
                if (lstBaseClass[i].Equals(item))
                {
                    iIndex = i;
                    break;
                }
            }

            return iIndex;
        }

        void System.Collections.Generic.IList<T>.Insert(int index, T item)
        {
            if (item.IsMarkedForRemoval)
                throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");

            List<T> lstBaseClass = GetSubClassItems();

            if (index < 0 || index > lstBaseClass.Count)
                throw new ArgumentOutOfRangeException();

            if (index == lstBaseClass.Count)
            {
                m_lstBOBaseClass.Add(item);
                return;
            }

            int idxInBase = m_lstBOBaseClass.IndexOf(lstBaseClass[index]);

            m_lstBOBaseClass.Insert(idxInBase, item);
        }

        void System.Collections.Generic.IList<T>.RemoveAt(int index)
        {
            List<T> lstBaseClass = GetSubClassItems();

            if (index < 0 || index > lstBaseClass.Count)
                throw new ArgumentOutOfRangeException();

            int idxInBase = m_lstBOBaseClass.IndexOf(lstBaseClass[index]);

            m_lstBOBaseClass.RemoveAt(idxInBase);
        }

        T System.Collections.Generic.IList<T>.this[int index]
        {
            get
            {
                List<T> lstBaseClass = GetSubClassItems();

                if (index < 0 || lstBaseClass.Count <= index)
                    throw new IndexOutOfRangeException();

                T item = lstBaseClass[index];

                return item;
            }
            set
            {
                if (value.IsMarkedForRemoval)
                    throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");

                List<T> lstBaseClass = GetSubClassItems();

                if (index < 0 || lstBaseClass.Count <= index)
                    throw new IndexOutOfRangeException();

                int idxInBase = m_lstBOBaseClass.IndexOf(lstBaseClass[index]);

                m_lstBOBaseClass[idxInBase] = value;
            }
        }
        #endregion

        #region - ICollection<T> Explicit Members -
        
        void System.Collections.Generic.ICollection<T>.Add(T item)
        {
            if (item.IsMarkedForRemoval)
                throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");

            m_lstBOBaseClass.Add(item);

        }

        void System.Collections.Generic.ICollection<T>.Clear()
        {
            m_lstBOBaseClass.RemoveAll(delegate(U baseClass) { return baseClass is T; });
        }

        bool System.Collections.Generic.ICollection<T>.Contains(T item)
        {
            return GetSubClassItems().Contains(item);
        }

        void System.Collections.Generic.ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {

            if (array == null)
                throw new ArgumentNullException();

            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException();

            List<T> lstBaseClass = GetSubClassItems();

            if (lstBaseClass.Count > array.Length - arrayIndex)
                throw new ArgumentException();

            for (int i = 0; i < lstBaseClass.Count; i++)
            {
                array[arrayIndex] = lstBaseClass[i]; ;
                arrayIndex++;
            }
        }

        int System.Collections.Generic.ICollection<T>.Count
        {
            get
            {
                List<T> lstBaseClass = GetSubClassItems();
                return lstBaseClass.Count;
            }
        }

        bool System.Collections.Generic.ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        bool System.Collections.Generic.ICollection<T>.Remove(T item)
        {
            bool bRemoved = false;
            foreach (T baseClass in GetSubClassItems())
            {
                if (baseClass.Equals(item))
                {
                    bRemoved = m_lstBOBaseClass.Remove(baseClass);
                    break;
                }
            }

            return bRemoved;
        }
        #endregion

        #region - IEnumerable<T> Explicit Members -
        
        IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
        {
            foreach (U baseClass in m_lstBOBaseClass)
            {
                if (baseClass is T)
                    yield return (T)baseClass;
            }
        }
        #endregion

        #region - private help methods -
        /// <summary>
        /// Builds a fresh list of the T elements in shared-list order on every call. `as T` cannot
        /// give null after a passing `is T` test, and a null element in the shared list fails `is
        /// T`, so it is left out.
        /// </summary>
        private List<T> GetSubClassItems()
        {
            List<T> lstBaseClass = new List<T>();

            foreach (U baseClass in m_lstBOBaseClass)
            {
                if (baseClass is T)
                    lstBaseClass.Add(baseClass as T);
            }

            return lstBaseClass;
        }
        #endregion
    }
}
