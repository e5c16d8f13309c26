/*
 * Picks and caches one process-wide factory for workspace data access objects, chosen by the
 * configured database type. The concrete subclasses each return the reader and writer variants for
 * their own database.
 */
using System;

using Privitix.DAO;
using Privitix.Threading;
using Privitix.Web.UI.Workspace.DAO;

namespace Privitix.Web.DAO
{
    public abstract class WebDAOFactory : DAOFactory
    {
        /// <summary>
        /// Filled on the first successful call to GetDAOFactory and returned unchanged afterwards.
        /// </summary>
        private static WebDAOFactory m_daoFactory = null;
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public static WebDAOFactory GetDAOFactory()
        {
            // Double-checked locking: the outer test skips the lock once the factory exists, and
            // the inner test stops a second thread that waited on the lock from building another
            // instance.
            if (m_daoFactory == null)
            {
                using (TimedLock.Lock(typeof(WebDAOFactory), "WebDAOFactory"))
                {
                    if (m_daoFactory == null)
                    {
                        // Any value other than "MySQL" or "MSSQL" leaves the field null, so the
                        // call returns null and the next call tries again.
                        switch (DAOFactory.DatabaseType)
                        {
                            case "MySQL":
                                m_daoFactory = new WebDAOMySQLFactory();
                                break;
                            case "MSSQL":
                                m_daoFactory = new WebDAOMSSQLFactory();
                                break;
                        }
                    }
                }
            }
            return m_daoFactory;
        }

        public abstract WorkspaceWriterDAOSQL GetWorkspaceWriterDAO();
        public abstract WorkspaceWriterDAOSQL GetWorkspaceWriterDAO(Int32 iUserID, Int32 iApplicationID);
        public abstract WorkspaceReaderDAOSQL GetWorkspaceReaderDAO();
    }
}
