/*
 * Reads web service script records through a SQL DAO and, in the cached subclass, keeps all
 * records in one static list shared by every instance. WebServiceScriptReader passes each query
 * straight to the DAO. CachedWebServiceScriptReader loads the full list on the first GetAll, hands
 * out copies, and answers name lookups by scanning that list; ClearCache, Clear and Remove all
 * drop the whole list so the next read reloads it from the database.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Nmea.Command;
using Privitix.Threading;
using System.Threading;

namespace WelmeRel.WebServiceScript
{
    public class WebServiceScriptReader : BOReaderBase
    {
        public WebServiceScriptReader()
        {
            DaoBaseObject = new DAO.WebServiceScriptReaderDAOSQL();
        }

        public virtual IEnumerable<WebServiceScriptBag> GetAll()
        {
            return m_DAO.GetAll();
        }

        public virtual IEnumerable<WebServiceScriptBag> GetByApplication(int iApplicationID)
        {
            return m_DAO.GetByApplication(iApplicationID);
        }
        public virtual IEnumerable<WebServiceScriptBag> GetByApplicationAndScriptApp(int iApplicationID, int iScriptAppID)
        {
            return m_DAO.GetByApplicationAndScriptApp(iApplicationID, iScriptAppID);
        }

        /// <summary>
        /// Casts the DAO object set in the constructor to the SQL DAO type.
        /// </summary>
        private WebServiceScript.DAO.WebServiceScriptReaderDAOSQL m_DAO
        {
            get { return (WebServiceScript.DAO.WebServiceScriptReaderDAOSQL)DaoBaseObject; }
        }
    }

    /// <summary>
    /// Cached versionof the reader. Use when retrieval is frequent and the overhead of sql calls is undesirable.
    /// </summary>
    public class CachedWebServiceScriptReader : WebServiceScriptReader
        , ICache
    {
        /// <summary>
        /// Null means not loaded; shared by all instances and guarded by m_rwLock.
        /// </summary>
        private static List<WebServiceScriptBag> m_listServiceScripts = null;
        private static readonly ReaderWriterLock m_rwLock = new ReaderWriterLock();

        #region WebServiceScriptReader

        public override IEnumerable<WebServiceScriptBag> GetAll()
        {
            List<WebServiceScriptBag> returnValue = null;

            // Read from cache
            using (TimedReaderWriterLock.ReaderLock(m_rwLock, "Web Service Script Reader - read"))
            {
                if (m_listServiceScripts != null)
                {
                    // Callers get a copy, so changing the returned list never changes the cached
                    // one.
                    returnValue = new List<WebServiceScriptBag>(m_listServiceScripts);
                }
            }

            // The reader lock is released before the writer lock is taken, so another thread may
            // fill the cache in between; the null check below keeps the list from loading twice.
            if (returnValue == null)
            {
                // Populate cache
                using (TimedReaderWriterLock.WriterLock(m_rwLock, "Web Service Script Writer - write"))
                {
                    if (m_listServiceScripts == null)
                    {
                        m_listServiceScripts = new List<WebServiceScriptBag>(base.GetAll());
                    }

                    returnValue = new List<WebServiceScriptBag>(m_listServiceScripts);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Scans the full cached list: the application id must match exactly and the name ignoring
        /// case, and the first match wins, e.g. "Orders" finds a bag named "orders" in the same
        /// application.
        /// </summary>
        public virtual WebServiceScriptBag GetByApplicationAndName(int iApplicationID, string strName)
        {
            foreach(WebServiceScriptBag bag in GetAll())
            {
                if(bag.ApplicationID == iApplicationID && String.Compare(bag.Name,strName,true) == 0)
                {
                    return bag;
                }
            }

            return null;
        }

        #endregion


        #region ICache

        /// <summary>
        /// Under the writer lock, so no reader sees a half-cleared state; the next GetAll reloads
        /// every record.
        /// </summary>
        public static void ClearCache()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLock, "Web Service Script Writer - clear"))
            {
                m_listServiceScripts = null;
            }
        }

        public void Clear()
        {
            ClearCache();
        }

        /// <summary>
        /// The key is ignored; any removal clears the whole cache.
        /// </summary>
        public void Remove(string strKey)
        {
            ClearCache();
        }

        #endregion
    }
}
