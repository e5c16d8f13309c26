/*
 * Presents the channel IDs held by the ChannelNotifier entries of a shared notifier list as a
 * plain list of ints. The list can also hold other notifiers, which this view skips. Each call
 * first builds a fresh snapshot of the ChannelNotifier entries in their list order, then turns a
 * position in that snapshot into a position in the underlying list. Writes go straight to the
 * caller's list, so changes made through the wrapper and changes made to the list directly show up
 * in each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Channel;

namespace WelmeRel.Online.Event
{
    public sealed class EventChannelIDListWrapper : IList<int>
    {
        /// <summary>
        /// Owned by the caller and changed in place. It can hold notifiers of any kind, and this
        /// view uses only the ChannelNotifier ones.
        /// </summary>
        private List<Notifier> m_lstNotifiers;
        /// <summary>
        /// Stamped onto every ChannelNotifier the wrapper creates.
        /// </summary>
        private int m_iApplicationId;

        private EventChannelIDListWrapper() { }

        public EventChannelIDListWrapper(List<Notifier> lstNotifiers, int iApplicationId)
        {
            m_lstNotifiers = lstNotifiers;
            m_iApplicationId = iApplicationId;
        }

        #region IList<int> Members

        /// <summary>
        /// Returns the position among channel notifiers only, not the position in the full list.
        /// With duplicate IDs it finds the first one, and -1 if none matches.
        /// </summary>
        public int IndexOf(int item)
        {
            int iIndex = -1;
            List<ChannelNotifier> lstChannelNotifiers = m_GetChannelNotifiers();
            for (int i = 0; i < lstChannelNotifiers.Count; i++)
            {
                if (lstChannelNotifiers[i].ChannelID.Equals(item))
                {
                    iIndex = i;
                    break;
                }
            }

            return iIndex;
        }

        public void Insert(int index, int item)
        {
            List<ChannelNotifier> lstChannelNotifiers = m_GetChannelNotifiers();
            if (index < 0 || index > lstChannelNotifiers.Count)
                throw new ArgumentOutOfRangeException();

            ChannelNotifier channel = new ChannelNotifier();
            channel.ChannelID = item;
            channel.ApplicationID = m_iApplicationId;
            channel.Name = item.ToString() + " ChannelNotifier";
            // An index one past the last channel appends at the very end of the full list, after
            // any other notifiers.
            if (index == lstChannelNotifiers.Count)
            {
                m_lstNotifiers.Add(channel);
                return;
            }

            // Otherwise the new entry goes in front of the channel notifier now at that channel
            // position. For example, with [A, C5, B, C7] and Insert(1, 9), C7 sits at full index
            // 3, which gives [A, C5, B, C9, C7] and a channel view of 5, 9, 7.
            int iNotifierIndex = m_lstNotifiers.IndexOf(lstChannelNotifiers[index]);
            m_lstNotifiers.Insert(iNotifierIndex, channel);
        }

        public void RemoveAt(int index)
        {
            List<ChannelNotifier> lstChannelNotifiers = m_GetChannelNotifiers();
            if (index < 0 || index > lstChannelNotifiers.Count)
                throw new ArgumentOutOfRangeException();

            int iNotifierIndex = m_lstNotifiers.IndexOf(lstChannelNotifiers[index]);
            m_lstNotifiers.RemoveAt(iNotifierIndex);
        }

        public int this[int index]
        {
            get
            {
                List<ChannelNotifier> lstChannelNotifiers = m_GetChannelNotifiers();
                if (index < 0 || lstChannelNotifiers.Count <= index)
                    throw new IndexOutOfRangeException();

                return lstChannelNotifiers[index].ChannelID;
            }
            set
            {
                List<ChannelNotifier> lstChannelNotifiers = m_GetChannelNotifiers();
                if (index < 0 || lstChannelNotifiers.Count <= index)
                    throw new IndexOutOfRangeException();

                // The setter swaps in a new ChannelNotifier in the same slot rather than editing
                // the old one. Only the ID, the application ID and a name such as "7
                // ChannelNotifier" carry over.
                int iNotifierIndex = m_lstNotifiers.IndexOf(lstChannelNotifiers[index]);
                ChannelNotifier channel = new ChannelNotifier();
                channel.ChannelID = value;
                channel.ApplicationID = m_iApplicationId;
                channel.Name = value.ToString() + " ChannelNotifier";
                m_lstNotifiers[iNotifierIndex] = channel;
            }
        }

        #endregion

        #region ICollection<int> Members

        /// <summary>
        /// Always appends at the end of the full list, like Insert at index Count.
        /// </summary>
        public void Add(int item)
        {
            ChannelNotifier channel = new ChannelNotifier();
            channel.ChannelID = item;
            channel.ApplicationID = m_iApplicationId;
            channel.Name = item.ToString() + " ChannelNotifier";
            m_lstNotifiers.Add(channel);
        }

        public void Clear()
        {
            // Only channel notifiers are removed. Every other kind stays in the shared list.
            m_lstNotifiers.RemoveAll(n => { return n is ChannelNotifier; });
        }

        public bool Contains(int item)
        {
            return m_Contains(m_GetChannelNotifiers(), item);
        }

        public void CopyTo(int[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException();
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException();

            List<ChannelNotifier> lstChannelNotifiers = m_GetChannelNotifiers();
            // Needs room for every channel from arrayIndex on. For example, a length-5 array with
            // arrayIndex 3 and 3 channels fails, because 3 > 2.
            if (lstChannelNotifiers.Count > (array.Length - arrayIndex))
                throw new ArgumentException();

            for (int i = 0; i < lstChannelNotifiers.Count; i++)
            {
                array[arrayIndex] = lstChannelNotifiers[i].ChannelID;
                arrayIndex++;
            }
        }

        public int Count
        {
            get
            {
                // Rebuilds the snapshot on every read, so the cost grows with the size of the full
                // list.
                List<ChannelNotifier> lstChannelNotifiers = m_GetChannelNotifiers();
                return lstChannelNotifiers.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes only the first notifier with a matching ID, so duplicates after it remain.
        /// </summary>
        public bool Remove(int item)
        {
            bool fRemoved = false;
            foreach (ChannelNotifier chan in m_GetChannelNotifiers())
            {
                if (chan.ChannelID.Equals(item))
                {
                    fRemoved = m_lstNotifiers.Remove(chan);
                    break;
                }
            }

            return fRemoved;
        }

        #endregion

        #region IEnumerable<int> Members

        /// <summary>
        /// Walks the shared list lazily, so changing that list while enumerating makes the List
        /// enumerator throw.
        /// </summary>
        public IEnumerator<int> GetEnumerator()
        {
            foreach (Notifier notify in m_lstNotifiers)
            {
                if (notify is ChannelNotifier)
                    yield return (notify as ChannelNotifier).ChannelID;
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (Notifier notify in m_lstNotifiers)
            {
                if (notify is ChannelNotifier)
                    yield return (notify as ChannelNotifier).ChannelID;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a new list each call, so callers may index it freely. The order matches the
        /// shared list, which is what makes the position mapping in Insert, RemoveAt and the
        /// indexer line up.
        /// </summary>
        private List<ChannelNotifier> m_GetChannelNotifiers()
        {
            List<ChannelNotifier> channelList = new List<ChannelNotifier>();

            foreach (Notifier notify in m_lstNotifiers)
            {
                if (notify is ChannelNotifier)
                    channelList.Add(notify as ChannelNotifier);
            }

            return channelList;
        }

        private bool m_Contains(List<ChannelNotifier> lstChannelNotifiers, int iChannelID)
        {
            ChannelNotifier channel = lstChannelNotifiers.Find(cn => { return cn.ChannelID.Equals(iChannelID); });
            return (channel != null);
        }

        #endregion
    }
}
