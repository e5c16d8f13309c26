/*
 * Abstract factory for the reporting DAOs, with one abstract getter per DAO kind for each SQL
 * dialect to implement. GetDAOFactory creates a single shared instance, chosen from
 * DAOFactory.DatabaseType, the first time it is called. Every later call returns that cached
 * instance.
 */
using Privitix.DAO;
using Privitix.Threading;

namespace WelmeRel.Reporting.v3.DAO
{
    public abstract class ReportingDAOFactory : DAOFactory
    {
        /// <summary>
        /// Shared factory, null until the first successful GetDAOFactory call.
        /// </summary>
        private static ReportingDAOFactory m_DaoFactory = null;
        /* abstract methods for all daos */
        public abstract ReportDataProviderDAOSQL GetReportDataProviderDAO();
        public abstract QueryReaderDAOSQL GetQueryReaderDAO();
        public abstract ReportDataStoreWriterDAOSQL GetReportDataStoreWriterDAO();
        public abstract ReportDataProviderLogReaderDAOSQL GetReportDataProviderLogReaderDAO();
        public abstract ReportRendererDAOSQL GetReportRendererDAO();
        public abstract StateManagerDAOSQL GetStateManagerDAO();
        internal abstract JobLogDAO GetJobLogDAO();
        public abstract SpeedQueryDataStoreDAO GetSpeedQueryStoreDAO();
        public abstract QueryStateWriterDAO GetQueryStateWriterDAO();

        public static ReportingDAOFactory GetDAOFactory()
        {
            // Double-checked locking: the outer test skips the lock once the factory exists. The
            // inner test stops a second thread that was waiting on the lock from creating another
            // instance.
            if (m_DaoFactory == null)
            {
                using (TimedLock.Lock(typeof(ReportingDAOFactory)))
                {
                    if (m_DaoFactory == null)
                    {
                        // Any value other than "MySQL" or "MSSQL" leaves the field null, so the
                        // method returns null and the next call tries again.
                        switch (DAOFactory.DatabaseType)
                        {
                            case "MySQL":
                                m_DaoFactory = new ReportingMySQLDAOFactory();
                                break;
                            case "MSSQL":
                                m_DaoFactory = new ReportingMSSQLDAOFactory();
                                break;
                        }
                    }
                }
            }
            return m_DaoFactory;
        }
    }
}
