/*
 * Creates one process-wide DAO factory on first use, chosen by the configured database type.
 */
using Privitix.DAO;
using Privitix.Threading;

using WelmeRel.Dispatch.DAO;

namespace WelmeRel.Dispatch
{
    /// <summary>
    /// Class for choosing DAO factory depending on the Database type.
    /// Singelton
    /// </summary>
    public abstract class DispatchDAOFactory : DAOFactory
    {
        /// <summary>
        /// Set once under the lock and then shared by all callers.
        /// </summary>
        private static DispatchDAOFactory m_daoFactory = null;

        public abstract JobStatusWriterDAO GetJobStatusWriterDAO();

        public static DispatchDAOFactory GetDAOFactory()
        {
          
            // The unlocked check skips the lock once a factory exists. The second check inside the
            // lock stops two threads that both saw null from each creating a factory.
            if (m_daoFactory == null)
            {
                // thread safe part
                using (TimedLock.Lock(typeof(DispatchDAOFactory), "DispatchDAOFactory"))
                {
                    if (m_daoFactory == null)
                    {
                        string strDatabaseType = Privitix.DAO.DAOFactory.DatabaseType;
                        // Any type other than MySQL or MSSQL leaves the field null, so null is
                        // returned and the next call tries again.
                        switch (strDatabaseType)
                        {
                            case "MySQL":
                                m_daoFactory = new DispatchDAOMySQLFactory();
                                break;

                            case "MSSQL":
                                m_daoFactory = new DispatchDAOMSSQLFactory();
                                break;
                        }
                    }
                }
            }
            return m_daoFactory;
       }
    }
}
