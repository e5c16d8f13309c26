namespace Privitix.Threading
{
	using System.Collections;

	/// <summary>
	/// This class is used for iterating over a list that changes
	/// while iterating. The result should be that entries that
	/// were not skipped in a foreach loop would be included but
	/// not run twice.
	/// The returned reference from Reset do not have to be set to
	/// a new DynamicIterator before using it, but if the original
	/// list has been replaced, a new DynamicIterator should be used.
	/// </summary>
	public class DynamicIterator : IEnumerable, IEnumerator
	{
		private IList m_list = null;

		private object m_objLast = null;
		private object m_objCurrent = null;
		private int m_iListCount = 0;
		private int m_iListIndex = 0;

		/// <summary>
		/// Construct iterator to the supplied list.
		/// </summary>
		/// <param name="list">The list to iterate.</param>
		public DynamicIterator(IList list)
		{
			m_list = list;
		}

		/// <summary>
		/// Returns itself, so this object can only be enumerated by one loop at a time. Starting
		/// again requires Reset.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		object IEnumerator.Current
		{
			get { return m_objCurrent; }
		}

		bool IEnumerator.MoveNext()
		{
			using (TimedLock.Lock(m_list))
			{
				// The count and item are re-read under the list's lock on each step, so items
				// added or removed between steps are picked up.
				m_iListCount = m_list.Count;
				while (true)
				{
					m_objCurrent = null;
					if (m_iListIndex < m_iListCount)
					{
						m_objCurrent = m_list[m_iListIndex];
						// If the slot still holds the item just returned, the walk moves past it.
						// After a removal earlier in the list, the next item shifts into the
						// current index and is returned without advancing. This is how items are
						// kept from being returned twice or skipped.
						if (m_objCurrent != m_objLast)
						{
							break;
						}
						m_iListIndex++;
					}
					else
					{
						break;
					}
				}
				m_objLast = m_objCurrent;
			}
			// A null list entry is seen as the end of the walk.
			return m_objCurrent != null;
		}

		void IEnumerator.Reset()
		{
			m_objLast = null;
			m_objCurrent = null;
			m_iListCount = 0;
			m_iListIndex = 0;
		}
	}
}
