using System.Collections;
using System.Threading;
using Privitix.Threading;

namespace Privitix.Cache
{
    /// <summary>
    /// An unlimited size, locked thread safe cache class.
    /// </summary>
    public class Cache : CacheFactory<Cache>, Privitix.Nmea.Command.ICache
    {

        #region Private Vars

        /// <summary>
        /// The internal cache container
        /// </summary>
        private Hashtable m_htCache = new Hashtable();

        /// <summary>
        /// Per-instance lock, separate from the static lock in CacheFactory that guards only the
        /// registry.
        /// </summary>
        private ReaderWriterLock m_rwLock =
            new ReaderWriterLock();

        #endregion
        #region Protected Properties

        /// <summary>
        /// Gets The underlying Hashtable used for this cache.
        /// </summary>
        protected Hashtable CacheTable
        {
            get { return m_htCache; }
        }

        /// <summary>
        /// Gets the cache reader writer lock.
        /// </summary>
        protected ReaderWriterLock CacheLock
        {
            // Exposed so derived caches can keep their own bookkeeping consistent with the table
            // under one lock.
            get { return m_rwLock; }
        }
        #endregion
        #region ICache Members

        /// <summary>
        /// Clears this cache.
        /// </summary>
        public virtual void Clear()
        {
            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                CacheTable.Clear();
            }
        }

        /// <summary>
        /// Gets the cache item count.
        /// </summary>
        /// <returns></returns>
        public virtual int Count()
        {
            int ret = 0;

            using (TimedReaderWriterLock.ReaderLock(CacheLock))
            {
                ret = CacheTable.Count;
            }

            return ret;
        }

        /// <summary>
        /// Inserts an item into the cache.
        /// </summary>
        /// <param name="strKey">The key.</param>
        /// <param name="item">The cached object.</param>
        public virtual void Insert(string strKey, object item)
        {
            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                // Indexer assignment replaces an existing value for the key instead of throwing on
                // a duplicate.
                CacheTable[strKey] = item;
            }
        }

        /// <summary>
        /// Gets the cache item.
        /// </summary>
        /// <param name="key">The unique cache key.</param>
        /// <returns></returns>
        public virtual object GetItem(string key)
        {
            object ret = null;

            using (TimedReaderWriterLock.ReaderLock(CacheLock))
            {
                // A missing key yields null, so a stored null and an absent key cannot be told
                // apart here.
                ret = CacheTable[key];
            }

            return ret;
        }


        /// <summary>
        /// Removes an item from the cache at a specific key index.
        /// </summary>
        /// <param name="key">The key.</param>
        public virtual void Remove(string key)
        {
            using (TimedReaderWriterLock.WriterLock(CacheLock))
            {
                // Removing a key that is not present is a no-op.
                CacheTable.Remove(key);
            }
        }

        /// <summary>
        /// Determines if this cache contains the specified cache item at key.
        /// </summary>
        /// <param name="strKey">The unique cache key.</param>
        /// <returns>A value that indicates the existence of a cache item.</returns>
        public virtual bool Contains(string strKey)
        {
            using (TimedReaderWriterLock.ReaderLock(CacheLock))
            {
                // Returns inside the using block, so the reader lock is released after the lookup
                // completes.
                return CacheTable.ContainsKey(strKey);
            }
        }

        #endregion
    }
}
