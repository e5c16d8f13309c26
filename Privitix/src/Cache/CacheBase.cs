using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Privitix.Threading;

namespace Privitix.Cache
{


    /// <summary>
    /// An unlimited size, locked thread safe cache class.
    /// </summary>
    public class CacheBase<T> where T:new()
    {
        #region default constructor

        /// <summary>
        /// Protected so instances come from GetCacheInstance rather than direct construction.
        /// </summary>
        protected CacheBase() { }

        #endregion
        #region Public Properties

        public static T GetCacheInstance
        {
            get
            {
                // Unlocked first check avoids taking the lock once the instance exists; the second
                // check under the lock stops two threads both creating one.
                if (m_cacheInstance == null)
                {
                    using (TimedLock lkLock = TimedLock.Lock(m_syncObject, "Cache.GetCacheInstance"))
                    {
                        if (m_cacheInstance == null)
                            m_cacheInstance = (default(T) != null ? default(T) : new T());
                    }
                }
                // For a value type T, default(T) is never null, so the default value is returned
                // rather than a constructed one.
                return m_cacheInstance;
            }
        }

        #endregion
        #region Private Properties

        protected static object m_syncObject = new Object();
        
        /// <summary>
        /// Class logger instance.
        /// </summary>
        protected static Logger m_log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every instance of the same closed generic type shares one table.
        /// </summary>
        static private Hashtable m_htCacheMap = null;
        static T m_cacheInstance = default(T);

        /// <summary>
        /// Gets The protected cache hash.
        /// </summary>
        protected System.Collections.Hashtable m_CacheTable
        {
            get
            {
                // Lazily recreated, which is what lets Clear work by setting the field to null.
                if (m_htCacheMap == null)
                    m_htCacheMap = new Hashtable();
                return m_htCacheMap;
            }
        }



        #endregion
        #region Public Methods

        /// <summary>
        /// Clears this cache.
        /// </summary>
        public virtual void Clear()
        {
            using (TimedLock lkLock = TimedLock.Lock(m_syncObject, "Cache.Clear"))
            {
                // Dropping the reference empties the cache; the next access through m_CacheTable
                // builds a fresh table.
                m_htCacheMap = null;
            }
        }

        /// <summary>
        /// Gets the cache item count.
        /// </summary>
        /// <returns></returns>
        public virtual int Count()
        {
            using (TimedLock lkLock = TimedLock.Lock(m_syncObject, "Cache.Count"))
            {
                return m_CacheTable.Count;
            }
        }

        /// <summary>
        /// Inserts an item into the cache.
        /// </summary>
        /// <param name="strKey">The key.</param>
        /// <param name="item">The cached object.</param>
        public virtual void Insert(string strKey, object item)
        {
            using (TimedLock lkLock = TimedLock.Lock(m_syncObject, "Cache.Insert"))
            {
                // An existing key keeps its first value; a second Insert with the same key is
                // ignored, unlike Cache.Insert.
                if (!m_CacheTable.Contains(strKey))
                {
                    m_CacheTable.Add(strKey, item);
                }
            }
        }

        /// <summary>
        /// Gets the cache item.
        /// </summary>
        /// <param name="key">The unique cache key.</param>
        /// <returns></returns>
        public virtual object GetItem(string key)
        {
            using (TimedLock lkLock = TimedLock.Lock(m_syncObject, "Cache.GetItem"))
            {
                // A missing key gives null.
                return m_CacheTable[key];
            }
        }

        /// <summary>
        /// Removes an item from the cache at a specific key index.
        /// </summary>
        /// <param name="key">The key.</param>
        public virtual void Remove(string key)
        {
            using (TimedLock lkLock = TimedLock.Lock(m_syncObject, "Cache.Remove"))
            {
                if (m_CacheTable.Contains(key))
                {
                    m_CacheTable.Remove(key);
                }
            }
        }
        #endregion
    }
}
