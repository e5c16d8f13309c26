using System.Threading;

using NLog;
using Privitix.Configuration;

using Privitix.Threading;
using Privitix.Scheduling.DAO;


namespace Privitix.DAO {
    /// <summary>
    /// A DAOFactory for the main application.
    /// 
    /// The singleton is selected according to the configured database type.
    /// 
    /// The proper way of using this instance is to use the GetDAOFactory-
    /// method to create a new DAO.
    /// </summary>
    public abstract class MainDAOFactory : DAOFactory {
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static MainDAOFactory m_daoFactory = null;

        #region DAO Lisitings
        /// <summary>
        /// Gets a new scheduler writer dao
        /// </summary>
        /// <returns>A scheduler writer dao</returns>
        public abstract SchedulerWriterDAO GetSchedulerWriterDAO();
        #endregion

        /// <summary>
        /// Returns the singleton instance of all database access types
        /// </summary>
        /// <returns>The singleton instance of all database access types</returns>
        public static MainDAOFactory GetDAOFactory() {
            // The unlocked check keeps the common path free of locking once the singleton exists.
            if (m_daoFactory == null) {
                //
                // This will prevent this object to be created by another
                // service/library when called simultaneously as this routine.
                //
                using (TimedLock dMutex = TimedLock.Lock(typeof(MainDAOFactory), "MainDAOFactory")) {
                    // Check again under the lock, because another thread may have created the
                    // instance while this one waited.
                    if (m_daoFactory == null) {
                        //
                        // Select the singleton according to the configuraton
                        //

                        string strDatabaseType = DAOFactory.DatabaseType;

                        // Matching is exact and case-sensitive. Any other database type leaves the
                        // singleton null, so the method returns null and the next call takes the
                        // lock again.
                        if (strDatabaseType == "MySQL") {
                            m_daoFactory = new MainDAOMySQLFactory();
                        } else if (strDatabaseType == "MSSQL") {
                            m_daoFactory = new MainDAOMSSQLFactory();
                        }
                    }
                }
            }

            return m_daoFactory;
        }
    }

    /// <summary>
    /// The MSSQL specific implementation of this DAO Factory
    /// </summary>
    public class MainDAOMSSQLFactory : MainDAOFactory {

        #region Specific DAO listings

        /// <summary>
        /// Gets a new scheduler writer dao
        /// </summary>
        /// <returns></returns>
        public override SchedulerWriterDAO GetSchedulerWriterDAO() {
            // A new DAO is created on every call; only the factory itself is shared.
            return new SchedulerWriterDAOMSSQL();
        }

        #endregion
    }

    /// <summary>
    /// The MySQL specific implementation of this DAO Factory
    /// </summary>
    public class MainDAOMySQLFactory : MainDAOFactory {

        #region Specific DAO listings

        /// <summary>
        /// Gets a new scheduler writer dao
        /// </summary>
        /// <returns></returns>
        public override SchedulerWriterDAO GetSchedulerWriterDAO() {
            return new SchedulerWriterDAOMySQL();
        }
        #endregion

    }
}
