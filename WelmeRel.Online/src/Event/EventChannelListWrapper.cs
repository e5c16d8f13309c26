/*
 * Presents the channel notifiers in a notifier list as a read-only list of EventChannel objects.
 * The wrapper keeps the given list and filters it down to its ChannelNotifier entries on every
 * read, so positions and counts ignore any other kind of notifier. Each channel is fetched by its
 * ChannelID through EventChannelReader.GetReader().GetChannel at the moment it is read, and
 * nothing is cached between calls. Every member that would change the list throws
 * NotSupportedException, and the explicit interface members forward to the public ones, so callers
 * get the same behavior either way.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Channel;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// A simple wrapper class that lists all the event channels for a given object.
    /// The wrapper class is read only; it only supports reading and traversing the event
    /// channels.
    /// </summary>
    public sealed class EventChannelListWrapper : IList<EventChannel>
    {
        /// <summary>
        /// The wrapped notifiers; these may be of any Notifier subtype, and only the
        /// ChannelNotifier entries are exposed.
        /// </summary>
        private IList<Notifier> m_lstNotifiers;

        /// <summary>
        /// Hidden so that a wrapper can only be built around a notifier list.
        /// </summary>
        private EventChannelListWrapper() { }
        /// <summary>
        /// E.g. to create an EventChannelList from a MobileObject we do
        /// EventChannelListWrapper eclWrapper = new EventChannelListWrapper( mobObj.Notifiers );
        /// </summary>
        public EventChannelListWrapper(IList<Notifier> lstNotifiers)
        {
            // Keeps the reference rather than a copy, so later changes to the caller's list show
            // up in every read.
            m_lstNotifiers = lstNotifiers;
        }

        #region Implementation of IList<EventChannel>

        /// <summary>
        /// Returns the position among channel notifiers only, matching ChannelID against item.ID,
        /// or -1 when nothing matches; e.g. notifiers [non-channel, channel 5, channel 7] and an
        /// item with ID 7 give 1. A null item throws at item.ID.
        /// </summary>
        public int IndexOf(EventChannel item)
        {
            int iIndex = -1;

            List<ChannelNotifier> chNotifs = m_GetChannelNotifiers();

            for (int i = 0; i < chNotifs.Count; i++)
            {
                if (chNotifs[i].ChannelID.Equals(item.ID))
                {
                    iIndex = i;
                    // Stops at the first match, so when channel IDs are duplicated the lowest
                    // position wins.
                    break;
                }
            }

            return iIndex;
        }

        public void Insert(int index, EventChannel item)
        {
            throw new NotSupportedException("Edit event channels not supported");
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException("Edit event channels not supported");
        }

        public EventChannel this[int index]
        {
            get
            {
                List<ChannelNotifier> chNotifs = m_GetChannelNotifiers();
                // Bounds are checked against the filtered count, and a bad index throws
                // IndexOutOfRangeException rather than ArgumentOutOfRangeException.
                if (index < 0 || chNotifs.Count <= index)
                {
                    throw new IndexOutOfRangeException();
                }

                // The channel is looked up by the string form of the ID each time the indexer is
                // read.
                EventChannel eventChannel = EventChannelReader.GetReader().GetChannel(chNotifs[index].ChannelID.ToString());
                return eventChannel;
            }
            set
            {
                throw new NotSupportedException("Edit event channels not supported");
            }
        }
        #endregion


        #region Implementation of ICollection<EventChannel>

        public void Add(EventChannel item)
        {
            throw new NotSupportedException("Edit event channels not supported");
        }

        public void Clear()
        {
            throw new NotSupportedException("Edit event channels not supported");
        }

        public bool Contains(EventChannel item)
        {
            // Reduces to an ID check, so any EventChannel with a matching ID counts as contained,
            // whatever its other fields hold.
            return m_Contains(m_GetChannelNotifiers(), item.ID);
        }

        public void CopyTo(EventChannel[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException();
            }
            else if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            List<ChannelNotifier> chNotifs = m_GetChannelNotifiers();
            // Room check: an array of length 5 with arrayIndex 3 has 2 free slots, so 2 channel
            // notifiers fit into slots 3 and 4, while 3 throw ArgumentException before anything is
            // written.
            if (chNotifs.Count > array.Length - arrayIndex)
            {
                throw new ArgumentException();
            }

            // arrayIndex serves as the write cursor and moves forward one slot per channel.
            for (int i = 0; i < chNotifs.Count; i++)
            {
                array[arrayIndex] = EventChannelReader.GetReader().GetChannel(chNotifs[i].ChannelID.ToString());
                arrayIndex++;
            }
        }

        public int Count
        {
            get
            {
                List<ChannelNotifier> chNotifs = m_GetChannelNotifiers();
                // Counts only channel notifiers and rebuilds the filtered list on every call.
                return chNotifs.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(EventChannel item)
        {
            throw new NotSupportedException("Edit event channels not supported");
        }
        #endregion


        #region Implementation of IEnumerable<EventChannel>

        /// <summary>
        /// Iterates lazily, filtering and looking up each channel as the caller advances, so there
        /// is one lookup per channel notifier on each pass.
        /// </summary>
        public IEnumerator<EventChannel> GetEnumerator()
        {
            foreach (Notifier notif in m_lstNotifiers)
            {
                if (notif is ChannelNotifier)
                {
                    EventChannel eventChannel = EventChannelReader.GetReader().GetChannel((notif as ChannelNotifier).ChannelID.ToString());
                    yield return eventChannel;
                }
            }
        }

        #endregion

        #region Implementation of IEnumerable

        /// <summary>
        /// Non-generic enumeration repeats the same filter and lookup as the generic one.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (Notifier notif in m_lstNotifiers)
            {
                if (notif is ChannelNotifier)
                {
                    EventChannel eventChannel = EventChannelReader.GetReader().GetChannel((notif as ChannelNotifier).ChannelID.ToString());
                    yield return eventChannel;
                }
            }
        }
        #endregion

        #region Explicit interface implementations

        /// <summary>
        /// The explicit members below only forward, so an edit through the interface still throws
        /// NotSupportedException.
        /// </summary>
        int IList<EventChannel>.IndexOf(EventChannel item)
        {
            return IndexOf(item);
        }

        void IList<EventChannel>.Insert(int index, EventChannel item)
        {
            Insert(index, item);
        }

        void IList<EventChannel>.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        EventChannel IList<EventChannel>.this[int index]
        {
            get { return this[index]; }
            set { this[index] = value; }
        }

        void ICollection<EventChannel>.Add(EventChannel item)
        {
            Add(item);
        }

        void ICollection<EventChannel>.Clear()
        {
            Clear();
        }

        bool ICollection<EventChannel>.Contains(EventChannel item)
        {
            return Contains(item);
        }

        void ICollection<EventChannel>.CopyTo(EventChannel[] array, int arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }

        int ICollection<EventChannel>.Count
        {
            get { return Count; }
        }

        bool ICollection<EventChannel>.IsReadOnly
        {
            get { return IsReadOnly; }
        }

        bool ICollection<EventChannel>.Remove(EventChannel item)
        {
            return Remove(item);
        }

        IEnumerator<EventChannel> IEnumerable<EventChannel>.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion


        #region Get the channel notifiers
        /// <summary>
        /// Builds a fresh list of the ChannelNotifier entries in their original order; indexing,
        /// counting, searching and copying all work on this list.
        /// </summary>
        private List<ChannelNotifier> m_GetChannelNotifiers()
        {
            List<ChannelNotifier> chNotifs = new List<ChannelNotifier>();
            foreach (Notifier notif in m_lstNotifiers)
            {
                if (notif is ChannelNotifier)
                {
                    chNotifs.Add( notif as ChannelNotifier );
                }
            }
            return chNotifs;
        }

        private bool m_Contains(List<ChannelNotifier> lstChannelNotifiers, int iChannelID)
        {
            // Find returns null when no channel notifier matches, and that becomes false.
            ChannelNotifier chNotif = lstChannelNotifiers.Find(cn => { return cn.ChannelID.Equals(iChannelID); });
            return (chNotif != null);
        }
        #endregion
    }
}
