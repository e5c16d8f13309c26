/*
 * Keeps every link namespace in memory and serves lookups by ID, by application, and by
 * application plus name. Any lookup first runs m_loadAll, which loads all namespaces in one batch
 * from LinkNamespaceReader into a list plus an ID-to-index dictionary, both guarded by one
 * reader-writer lock. Remove and Clear empty both and reset the loaded flag, so the next lookup
 * reloads everything; GetCache hands out one shared instance.
 */
using System.Collections.Generic;
using System.Web;
using System.Threading;
using Privitix;
using Privitix.Threading;
using WelmeRel.Online.Link;
using Privitix.Link;
using WelmeRel.Online.Link.DAO;

namespace WelmeRel.Online.Link
{
    /// <summary>
    /// Provides a thread safe singleton cache that contains link namespaces.
    /// </summary>
    public class LinkNamespaceCache : Privitix.Nmea.Command.ICache
    {
        private static object m_oSingletonLock = new object();
        private static LinkNamespaceCache m_Singleton = null;
        private ReaderWriterLock m_rwLockNamespaces = new ReaderWriterLock();
        private List<LinkNamespace> m_listNamespaces = new List<LinkNamespace>();
        /// <summary>
        /// Maps a namespace ID to its index in m_listNamespaces; it is filled and cleared together
        /// with the list so the indexes stay valid.
        /// </summary>
        private Dictionary<int, int> m_dicIDIndex = new Dictionary<int, int>();
        private bool m_bLoadedAll = false;

        public LinkNamespaceCache()
        {
        }

        /// <summary>
        /// Get the link namespace cache.
        /// </summary>
        public static LinkNamespaceCache GetCache()
        {
            // The first check skips the lock once the instance exists; the second check, under the
            // lock, stops two threads that both saw null from creating two instances.
            if (m_Singleton == null)
            {
                using (TimedLock.Lock(m_oSingletonLock))
                {
                    if (m_Singleton == null)
                        m_Singleton = new LinkNamespaceCache();
                }
            }
            return m_Singleton;
        }

        /// <summary>
        /// Retrieve the LinkNamespace for the given app and name. 
        /// </summary>
        /// <returns>Returns the namepace or null if not found.</returns>
        public LinkNamespace GetByAppAndName(int iApplicationID, string strName)
        {
            m_loadAll();
            LinkNamespace ns = null;
            using (TimedReaderWriterLock.ReaderLock(m_rwLockNamespaces))
            {
                ns = m_listNamespaces.Find(x => x.ApplicationID == iApplicationID &&
                    x.Name == strName);
            }
            return ns;
        }

        /// <summary>
        /// Clears the whole cache instead of removing a single item. It is reloaded on the next "get" operation.
        /// </summary>
        public void Remove(string key)
        {
            Clear();
        }

        public void Clear()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLockNamespaces))
            {
                m_listNamespaces.Clear();
                m_dicIDIndex.Clear();
                m_bLoadedAll = false;
            }
        }

        /// <summary>
        /// Get all link namespaces for an application
        /// </summary>
        public List<LinkNamespace> GetByApplication(int iApplicationID)
        {
			m_loadAll();
            using (TimedReaderWriterLock.ReaderLock(m_rwLockNamespaces))
            {
                return m_listNamespaces.FindAll(x => x.ApplicationID == iApplicationID);
            }
        }

        private void m_loadAll()
        {
            if (!m_bLoadedAll)
            {
                LinkNamespaceReader reader = new LinkNamespaceReader();
                // The reader is queried before the writer lock is taken, so lookups are not
                // blocked during the fetch; two threads may both fetch, but the flag re-checked
                // under the lock lets only the first one fill the lists.
                List<LinkNamespace> nsList = reader.GetAll();

                using (TimedReaderWriterLock.WriterLock(m_rwLockNamespaces))
                {
                    if (!m_bLoadedAll)
                    {
                        m_listNamespaces.Clear();
                        m_dicIDIndex.Clear();
                        foreach (LinkNamespace ns in nsList)
                        {
                            // Each namespace's index is the list count before it is added, so the
                            // third namespace gets index 2; a repeated ID keeps only its last
                            // index while the list holds both.
                            m_dicIDIndex[ns.ID] = m_listNamespaces.Count;
                            m_listNamespaces.Add(ns);
                        }
                    }
                    m_bLoadedAll = true;
                }
            }
        }

        public LinkNamespace GetByID(int iNamespaceID)
        {
            m_loadAll();
            using (TimedReaderWriterLock.ReaderLock(m_rwLockNamespaces))
            {
                // An ID that was not loaded has no dictionary entry, so the indexer throws
                // KeyNotFoundException instead of returning null.
                return m_listNamespaces[m_dicIDIndex[iNamespaceID]];
            }
        }
    }
}
