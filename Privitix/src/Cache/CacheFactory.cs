using System;
using System.Collections;
using System.Threading;
using NLog;
using Privitix.Threading;


namespace Privitix.Cache
{

    /// <summary>
    /// Static singleton cache concurrency class.
    /// </summary>
    public class CacheFactory<T>
        where T : Cache, new()
    {
        /// <summary>
        /// Implements a reader/writer lock.
        /// </summary>
        private static ReaderWriterLock m_rwLock =
           new ReaderWriterLock();

        /// <summary>
        /// Registry of caches.
        /// </summary>
        private static Hashtable m_registeredCaches =
           new Hashtable();

        protected static Logger m_log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates a new cache instance if it does not already exist.
        /// </summary>
        /// <param name="strCacheId">The unique id of the cache.</param>
        /// <returns>A Cache instance</returns>
        public static T GetCacheInstance(string strCacheId)
        {
            // Stays null until the id is found or registered.
            T ret = null;

            // Attempt to access from the registered caches.
            using (TimedReaderWriterLock.ReaderLock(m_rwLock))
            {
                // Runs under the reader lock; the writer lock below is requested while that reader
                // lock is still held.
                if (m_registeredCaches.ContainsKey(strCacheId))
                {
                    ret = m_registeredCaches[strCacheId] as T;
                }
                else
                {
                    // Not registered. Lock for writing.
                    using (TimedReaderWriterLock.WriterLock(m_rwLock))
                    {
                        // Checked again under the writer lock because another thread may have
                        // registered the same id between the read and the write.
                        if (!m_registeredCaches.Contains(strCacheId))
                        {
                            ret = new T();
                            // Each id maps to exactly one instance for the life of the process;
                            // nothing in this class removes entries.
                            m_registeredCaches.Add(strCacheId, ret);
                        }
                        else
                        {
                            ret = m_registeredCaches[strCacheId] as T;
                        }
                    }
                }
            }


            return ret;
        }


    }

}
