using System;
using System.Collections;
using System.Collections.Specialized;
using NLog;
using Privitix.Threading;

namespace Privitix.Cache
{
    public class FixedSizeCache : Cache
    {
        #region Private Vars

        /// <summary>
        /// Orderded key/value pair of the item history.
        /// </summary>
        private OrderedDictionary m_ordHistory = null;
        /// <summary>
        /// Maps key to its history number so Remove can find the matching entry in m_History
        /// without a scan.
        /// </summary>
        private Hashtable m_htRevHistory = null;

        /// <summary>
        /// Gets or sets the maximum capacity of this cache.
        /// </summary>
        private int m_iCapacity = -1;

        /// <summary>
        /// Monotonic sequence number for insertions; a larger number means more recently inserted
        /// or touched. Reset only by Clear.
        /// </summary>
        private long m_lHistCount = 0;

        protected OrderedDictionary m_History
        {
            get
            {
                if (m_ordHistory == null) 
                    m_ordHistory = new OrderedDictionary();

                return m_ordHistory;
            }

        }

        protected Hashtable m_RevHistory
        {
            get
            {
                if (m_htRevHistory == null)
                    m_htRevHistory = new Hashtable();

                return m_htRevHistory;
            }

        }

        #endregion

        #region ICache Members

        /// <summary>
        /// Clears this cache.
        /// </summary>
        public override void Clear()
        {
            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                // Clear history.
                m_ordHistory = null;
                m_htRevHistory = null;
                m_lHistCount = 0;

                base.Clear();
            }
        }

        /// <summary>
        /// Inserts an item into the cache.
        /// </summary>
        /// <param name="strKey">The key.</param>
        /// <param name="item">The cached object.</param>
        public override void Insert(string strKey, object item)
        {
            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                if (!CacheTable.Contains(strKey))
                {
                    // A capacity of zero or less (the default -1) means no limit; at the limit one
                    // oldest entry is purged before adding.
                    if (CacheTable.Count >= m_iCapacity && m_iCapacity > 0)
                    {
                        PurgeOldest();
                    }

                    m_lHistCount++;
                    // History is ordered by insertion, so index 0 is always the least recently
                    // used key.
                    m_History.Add(m_lHistCount, strKey);
                    m_RevHistory.Add(strKey, m_lHistCount);

                    // Only new keys are stored; inserting an existing key leaves its value and age
                    // unchanged.
                    base.Insert(strKey, item);
                }
            }
        }

        /// <summary>
        /// Gets the cache item.
        /// </summary>
        /// <param name="key">The unique cache key.</param>
        /// <returns></returns>
        public override object GetItem(string key)
        {
            object ret = null;

            using (TimedReaderWriterLock rdLock = TimedReaderWriterLock.ReaderLock(CacheLock))
            {
                ret = base.GetItem(key);

                if (ret != null)
                {
                    // For an LRU cache, we update the age by
                    // pulling this item, removing, and re-inserting it in the next slot.
                    using (TimedReaderWriterLock.UpgradeToWriterLock(CacheLock))
                    {
                        // Remove then Insert moves the key to the end of the history, e.g. keys
                        // A(1),B(2): reading A gives B(2),A(3), so B is purged next.
                        Remove(key);
                        Insert(key, ret);
                    }
                }

            }

            return ret;
        }


        /// <summary>
        /// Removes an item from the cache at a specific key index.
        /// </summary>
        /// <param name="key">The key.</param>
        public override void Remove(string key)
        {
            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                base.Remove(key);

                if (m_RevHistory.Contains(key))
                {
                    // m_History is keyed by the boxed long sequence number, so the value from
                    // m_RevHistory is the key to remove.
                    m_History.Remove(m_RevHistory[key]);
                    m_RevHistory.Remove(key);
                }
            }
        }

        /// <summary>
        /// Purges the oldest item from this cache.
        /// </summary>
        protected void PurgeOldest()
        {
            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                // Positional index into the ordered history, not a key lookup, so this removes the
                // first-inserted remaining entry.
                Remove((string)m_History[0]);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the capacity of the cach.  When modifying this value,
        /// All oldest items will be removed until Capacity == value.
        /// </summary>
        public int Capacity
        {
            get { return m_iCapacity; }
            set
            {
                if (value > 0)
                {
                    // Purges while Count is at or above the new value, so the cache ends with
                    // value minus one items or fewer before the next insert.
                    while (Count() >= value)
                    {
                        PurgeOldest();
                    }
                    // Non-positive values are ignored, leaving the previous capacity in place.
                    m_iCapacity = value;
                }
            }
        }
        #endregion
    }
}
