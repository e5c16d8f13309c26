/*
 * Walks an IList by position: the index starts at -1, MoveNext pre-increments it and checks it
 * against the current Count, Current reads the list at that index, and Reset returns it to -1.
 */
using System;
using System.Collections;

namespace Privitix.DAO
{
	/// <summary>
	/// Enumerator class that steps through the items of an IList
	/// </summary>
    class Enumerator : System.Collections.IEnumerator
    {
        IList m_collection;
		int index;

        public Enumerator(IList collection)
        {
			m_collection = collection;
            index = -1;
        }

        public void Reset() 
        {
            index = -1;
        }

        public object Current
        {
            get 
			{
				return m_collection[index];			
			}
        }

         public bool MoveNext() 
        {
			return (++index < m_collection.Count);
        }
                
    }
}
