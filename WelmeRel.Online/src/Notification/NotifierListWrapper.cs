using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Notification.Channel;

namespace WelmeRel.Online.Notification
{
	/// <summary>
	/// Provides a list of notifier's. Use this class instead of a List&lt;Notifier&gt; because this class also performs the relationship management of notifier's.
	/// </summary>
	public sealed class NotifierListWrapper :
		System.Collections.Generic.IList<Notifier>
	{
		/// <summary>
		/// Shared with the caller, not copied, so changes made through either reference are visible
		/// in both.
		/// </summary>
		private IList<Notifier> m_lstNotifiers;

		/// <summary>
		/// Creates an instance of <code>NotifierListWrapper</code>. Private to disallow creation without parameters
		/// </summary>
		private NotifierListWrapper()
		{
		}

		/// <summary>
		/// Creates an instance of <code>NotifierListWrapper</code>
		/// </summary>
		/// <param name="lstNotifiers">List to wrap</param>
		public NotifierListWrapper(IList<Notifier> lstNotifiers)
		{
			m_lstNotifiers = lstNotifiers;
		}

		#region IList<Notifier> Members
	#region Public IList<Notifier> implementation

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public int IndexOf(Notifier item)
		{
			return m_lstNotifiers.IndexOf(item);
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		public void Insert(int index, Notifier item)
		{
			// This public Insert does not filter out ChannelNotifier, unlike Add and the explicit
			// interface Insert.
			if (item.IsMarkedForRemoval) throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");
			m_lstNotifiers.Insert(index, item);
		}



		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			Notifier item = m_lstNotifiers[index];
			// Removed from persistence before leaving the list; an exception from Remove() leaves
			// the item in the list.
			item.Remove();
			m_lstNotifiers.RemoveAt(index);
		}

		/// <summary>
		/// Retrieves a <see cref="Notifier"/>
		/// </summary>
		public Notifier this[int index]
		{
			get
			{
				return m_lstNotifiers[index];
			}
			set
			{
				// Replacing an entry does not call Remove() on the old notifier, and
				// ChannelNotifier is not filtered out here.
				if (value.IsMarkedForRemoval) throw new ArgumentException("Adding removed notifier is not allowed. Add a new notifier instance instead.");
				m_lstNotifiers[index] = value;
			}
		}

		/// <summary>
		/// Adds a notifier
		/// </summary>
		/// <param name="item">Notifier to add</param>
		public void Add(Notifier item)
		{
			// Checked before the type filter, so a ChannelNotifier that is marked for removal
			// still throws.
			if (item.IsMarkedForRemoval) throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");
			// Do not include internal notifiers
			if (item as ChannelNotifier == null)
			{
				// A ChannelNotifier is dropped without error, so Count does not grow and Contains
				// returns false for it afterwards.
				m_lstNotifiers.Add(item);
			}
		}

		/// <summary>
		/// Clears the list of internal references
		/// </summary>
		public void Clear()
		{
			// Every notifier is removed from persistence first; if one Remove() throws, the list
			// is not cleared.
			foreach (Notifier notifier in m_lstNotifiers)
			{
				notifier.Remove();
			}
			m_lstNotifiers.Clear();
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Contains(Notifier item)
		{
			return m_lstNotifiers.Contains(item);
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		public void CopyTo(Notifier[] array, int arrayIndex)
		{
			m_lstNotifiers.CopyTo(array, arrayIndex);
		}


		/// <summary>
		/// Number of notifier's in the class
		/// </summary>
		public int Count
		{
			get { return m_lstNotifiers.Count; }
		}

		/// <summary>
		/// Class is not read only if internal notifier list supports modification
		/// </summary>
		public bool IsReadOnly
		{
			get { return m_lstNotifiers.IsReadOnly; }
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Remove(Notifier item)
		{
			bool bRemoved = false;
			
			// Uses the wrapped list's equality; an item that was never in the list is not touched.
			bRemoved = m_lstNotifiers.Remove(item);

			// Only remove from database if it was removed from the list
			if (bRemoved)
				item.Remove();

			return bRemoved;
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <returns></returns>
		public IEnumerator<Notifier> GetEnumerator()
		{
			return m_lstNotifiers.GetEnumerator();
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <returns></returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_lstNotifiers.GetEnumerator();
		}
		#endregion
	#region Explicit IList<Notifier> interface implementation

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		int System.Collections.Generic.IList<Notifier>.IndexOf(Notifier item)
		{
			// The explicit interface members below mirror the public ones, so code calling through
			// IList<Notifier> gets the same rules.
			return m_lstNotifiers.IndexOf(item);
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		void System.Collections.Generic.IList<Notifier>.Insert(int index, Notifier item)
		{
			// Unlike the public Insert, this one skips a ChannelNotifier without error.
			if (item.IsMarkedForRemoval) throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");
			// Do not include internal notifiers
			if (item as ChannelNotifier == null)
			{
				m_lstNotifiers.Insert(index, item);
			}
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="index"></param>
		void System.Collections.Generic.IList<Notifier>.RemoveAt(int index)
		{
			Notifier item = m_lstNotifiers[index];
			item.Remove();
			m_lstNotifiers.RemoveAt(index);
		}

		/// <summary>
		/// Retrieves a <see cref="Notifier"/>
		/// </summary>
		Notifier System.Collections.Generic.IList<Notifier>.this[int index]
		{
			get
			{
				return m_lstNotifiers[index];
			}
			set
			{
				if (value.IsMarkedForRemoval) throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");
				m_lstNotifiers[index] = value;
			}
		}

		/// <summary>
		/// Adds a notifier
		/// </summary>
		/// <param name="item">Notifier to add</param>
		void System.Collections.Generic.ICollection<Notifier>.Add(Notifier item)
		{
			if (item.IsMarkedForRemoval) throw new ArgumentException("Adding removed business object is not allowed. Add a new instance of the business object instead.");
			// Do not include internal notifiers
			if (item as ChannelNotifier == null)
			{
				m_lstNotifiers.Add(item);
			}
		}

		/// <summary>
		/// Clears the list of internal references
		/// </summary>
		void System.Collections.Generic.ICollection<Notifier>.Clear()
		{
			foreach (Notifier notifier in m_lstNotifiers)
			{
				notifier.Remove();
			}
			m_lstNotifiers.Clear();
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		bool System.Collections.Generic.ICollection<Notifier>.Contains(Notifier item)
		{
			return m_lstNotifiers.Contains(item);
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		void System.Collections.Generic.ICollection<Notifier>.CopyTo(Notifier[] array, int arrayIndex)
		{
			m_lstNotifiers.CopyTo(array, arrayIndex);
		}


		/// <summary>
		/// Number of notifier's in the class
		/// </summary>
		int System.Collections.Generic.ICollection<Notifier>.Count
		{
			get { return m_lstNotifiers.Count; }
		}

		/// <summary>
		/// Class is not read only if internal notifier list supports modification
		/// </summary>
		bool System.Collections.Generic.ICollection<Notifier>.IsReadOnly
		{
			get { return m_lstNotifiers.IsReadOnly; }
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		bool System.Collections.Generic.ICollection<Notifier>.Remove(Notifier item)
		{
			bool bRemoved = false;
			
			bRemoved = m_lstNotifiers.Remove(item);

			// Only remove from database if it was removed from the list
			if (bRemoved)
				item.Remove();

			return bRemoved;
		}

		/// <summary>
		/// Interface implementation
		/// </summary>
		/// <returns></returns>
		System.Collections.Generic.IEnumerator<Notifier> System.Collections.Generic.IEnumerable<Notifier>.GetEnumerator()
		{
			return m_lstNotifiers.GetEnumerator();
		}
	#endregion
		#endregion

	}
}
