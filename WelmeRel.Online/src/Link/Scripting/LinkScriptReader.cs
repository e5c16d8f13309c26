/*
 * Reads link scripts through a DAO, filtered by application, user or script ID, and offers a
 * cached variant for whole-application lists. The cached reader keeps one static list for the last
 * requested application and enabled filter. It serves copies of that list under a reader lock and
 * rebuilds it under a writer lock when the arguments differ or the cache was cleared.
 */
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Threading;
using System.Threading;
using Privitix.Nmea.Command;
using WelmeRel.Online.Link.Scripting.DAO;
using WelmeRel.Online.Scripting.DAO;
using WelmeRel.Online.Scripting;

namespace WelmeRel.Online.Link.Scripting
{
    /// <summary>
    /// This class is not threadsafe. Be sure to have locks when using it. 
    /// </summary>
    public class LinkScriptReader : BOReaderBase
    {
        private LinkScriptReaderDAOSQL m_DAO
        {
            get
            {
                return (LinkScriptReaderDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Each reader gets its own DAO instance.
        /// </summary>
        public LinkScriptReader()
        {
            DaoBaseObject = new LinkScriptReaderDAOSQL();
        }

        public virtual List<LinkScriptBag> GetByApplication(int iApplicationID, bool bEnabledOnly)
        {
            return m_DAO.GetByApplication(iApplicationID, bEnabledOnly);
        }

        public List<LinkScriptBag> GetByApplicationAndUserID(int iApplicationID, int iUserID, bool bEnabledOnly)
        {
            return m_DAO.GetByApplicationAndUserID(iApplicationID, iUserID, bEnabledOnly);
        }

        public LinkScriptBag GetByApplicationAndID(int iApplicationID, int iScriptID, bool bEnabledOnly)
        {
            return m_DAO.GetByApplicationAndID(iApplicationID, iScriptID, bEnabledOnly);
        }
    }

    public class CachedLinkScriptReader : LinkScriptReader, ICache
    {
        private static readonly ReaderWriterLock m_rwLock = new ReaderWriterLock();

        /// <summary>
        /// Shared by all instances. Null means nothing is cached, and the two fields below are
        /// compared only while it is set.
        /// </summary>
        private static List<LinkScriptBag> m_listScripts = null;

        private static int m_iCachedApplicationID;

        private static bool m_bCachedEnabledOnly;

        public override List<LinkScriptBag> GetByApplication(int iApplicationID, bool bEnabledOnly)
        {
            List<LinkScriptBag> listScripts = null;

            using (TimedReaderWriterLock.ReaderLock(m_rwLock, "Link Script Reader - read"))
            {
                if (m_listScripts != null && m_iCachedApplicationID == iApplicationID && m_bCachedEnabledOnly == bEnabledOnly)
                {
                    // A copy is returned so callers can change their list without touching the
                    // cache.
                    listScripts = new List<LinkScriptBag>(m_listScripts);
                }
            }

            if (listScripts == null)
            {
                using (TimedReaderWriterLock.WriterLock(m_rwLock, "Link Script Reader - write"))
                {
                    // Checked again because another thread may have loaded or cleared the cache
                    // between the release of the reader lock and the taking of the writer lock.
                    if (m_listScripts == null || m_iCachedApplicationID != iApplicationID || m_bCachedEnabledOnly != bEnabledOnly)
                    {
                        // The cache holds the last loaded application and filter; calls with other
                        // arguments reload it.
                        m_listScripts = new List<LinkScriptBag>(base.GetByApplication(iApplicationID, bEnabledOnly));
                        m_iCachedApplicationID = iApplicationID;
                        m_bCachedEnabledOnly = bEnabledOnly;
                    }
                    listScripts = new List<LinkScriptBag>(m_listScripts);
                }
            }
            return listScripts;
        }

        public static void ClearCache()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLock, "Link Script Writer - clear"))
            {
                // Only the list is reset; the cached ID and filter stay but are ignored while it
                // is null.
                m_listScripts = null;
            }
        }

        #region ICache Members

        public void Clear()
        {
            ClearCache();
        }

        public void Remove(string strKey)
        {
            // The key is ignored; any removal clears the whole cache.
            ClearCache();
        }

        #endregion

    }
}
