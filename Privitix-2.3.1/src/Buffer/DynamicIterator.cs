using System;
using System.Collections;

namespace Privitix.Buffer
{
	/// <summary>
	/// DynamicIterator works similarly to an enumerator (or iterator), but allows
	/// the underlying collection to be inlined while enumerating on it. This can
	/// be used to iterate over a collection that has additional objects added while
	/// the iteration is taking place without using some other synchronization method.
	/// If for instance list contains four items, a while loop will be executed to
	/// get all items in the list.
	/// </summary>
	/// <example>
	/// ArrayList list = new ArrayList();
	/// list.Add(1);
	/// list.Add(2);
	/// list.Add(3);
	/// list.Add(4);
	/// foreach (object o in new DynamicIterator(list)) {
	///     Console.WriteLine ("Item = {0}", o);
	/// }
	/// </example>
	public class DynamicIterator : IEnumerable, IEnumerator
	{
		public DynamicIterator(IList list)
		{
			m_list = list;
		}

		/// <summary>
		/// Returns this instance, so only one enumeration can run at a time and the position
		/// carries over between loops.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		object IEnumerator.Current
		{
			get
			{
				return  m_objCurrent;
			}
		}

		/// <summary>
		/// Locks the list itself, so writers that add items must lock the same list for a
		/// consistent snapshot of Count.
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			lock (m_list)
			{
				m_iListCount = m_list.Count;

				while (true)
				{
					m_objCurrent = null;

					if (m_iListIndex < m_iListCount)
					{
						m_objCurrent = m_list[m_iListIndex];

						// Skips the item returned last time by reference, so each item is returned
						// once even when the index did not advance past it.
						if (m_objCurrent == m_objLast)
							m_iListIndex++;
						else
							break;
					}
					else
						break;
				}

				// If the end was reached, the last item becomes null and the next MoveNext can
				// return the same final item again.
				m_objLast = m_objCurrent;
			}

			// A null element in the list ends the enumeration, just as reaching the end does.
			return m_objCurrent != null;
		}

		void IEnumerator.Reset()
		{
			m_objLast = null;
			m_objCurrent = null;
			m_iListCount = 0;
			m_iListIndex = 0;
		}

		IList								m_list = null;
		object								m_objLast = null;
		object								m_objCurrent = null;
		int									m_iListCount = 0;
		int									m_iListIndex = 0;
	}
}
