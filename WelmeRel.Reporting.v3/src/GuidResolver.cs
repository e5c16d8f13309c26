/*
 * Maps a GUID string, application ID and type to an integer ID, fetched through the DAO and kept
 * in a static dictionary that every instance shares for the life of the process. Resolve tries a
 * read lock first and falls back to the writer lock and the database only on a miss, so each key
 * reaches the database once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.Reflection;
using Privitix.Threading;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3
{
    public class GuidResolver
    {
        protected WelmeRel.Reporting.v3.DAO.GuidResolverDAO DAO
        {
            get 
            {
                if (m_DAO == null)
                {
                    m_DAO = new WelmeRel.Reporting.v3.DAO.GuidResolverDAO();
                }
                return m_DAO;
            }
        }

        private WelmeRel.Reporting.v3.DAO.GuidResolverDAO m_DAO = null;
        /// <summary>
        /// Keys come from m_CreateCacheKey; entries are only added, never removed.
        /// </summary>
        private static Dictionary<string, int> m_idCache;
        private static ReaderWriterLock m_rwLock;

        static GuidResolver()
        {
            m_rwLock = new ReaderWriterLock();
            m_idCache = new Dictionary<string, int>();
        }

        public int Resolve(string strGuid, int iApplicationID, Type type)
        {
            string cacheKey = m_CreateCacheKey(strGuid, iApplicationID, type);

            using (TimedReaderWriterLock.ReaderLock(m_rwLock, "GuidResolver - Read"))
            {
                int id;
                if (m_idCache.TryGetValue(cacheKey, out id))
                {
                    return id;
                }
            }

            // Runs outside both locks, so connection setup never blocks readers.
            DAOFactory.EnsureConnection();

            using (TimedReaderWriterLock.WriterLock(m_rwLock, "GuidResolver - Write"))
            {
                int id;
                // Checked again because another thread may have added the key between leaving the
                // read lock and taking this one; without it, Add would throw on the duplicate key.
                if (m_idCache.TryGetValue(cacheKey, out id))
                {
                    return id;
                }

                id = DAO.Resolve(strGuid, iApplicationID, type);
                m_idCache.Add(cacheKey, id);
                return id;
            }
        }

        private string m_CreateCacheKey(string strGuid, int iApplicationID, Type type)
        {
            if (string.IsNullOrEmpty(strGuid))
            {
                throw new ArgumentNullException("Guid is null or empty");
            }

            // For example "abc", 5 and System.String give "abc_5_System.String".
            return strGuid + "_" + iApplicationID + "_" + type.FullName;
        }
    }
}
