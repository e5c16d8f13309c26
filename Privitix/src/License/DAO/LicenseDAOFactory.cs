using Privitix.DAO;
using Privitix.Threading;

namespace Privitix.License.DAO
{
    /// <summary>
    /// Factory for the licence DAOs of the configured database type.
    /// </summary>
    public abstract class LicenseDAOFactory : DAOFactory
    {
        /// <summary>
        /// Created once and shared; no instance is created for a database type other than MySQL or
        /// MSSQL.
        /// </summary>
        private static LicenseDAOFactory m_daoFactory = null;

        /// <summary>
        /// Static Method to get the DAO factory.
        /// </summary>
        public static LicenseDAOFactory GetDAOFactory()
        {
            if (m_daoFactory == null)
            {
                // Double-checked locking so that only one thread creates the factory.
                using (TimedLock.Lock(typeof(LicenseDAOFactory), "LicenseDAOFactory"))
                {
                    if (m_daoFactory == null)
                    {
                        string strDatabaseType = DAOFactory.DatabaseType;

                        if (strDatabaseType == "MySQL")
                        {
                            m_daoFactory = new LicenseMySQLDAOFactory();
                        }
                        else if (strDatabaseType == "MSSQL")
                        {
                            m_daoFactory = new LicenseMSSQLDAOFactory();
                        }
                    }
                }
            }
            // Returns null when DatabaseType matches neither supported back end.
            return m_daoFactory;
        }

        public abstract UserSearchDAOSQL GetUserSearchDAOSQL();

        public abstract LicenseReaderDAOSQL GetLicenseReaderDAOSQL();

        public abstract LicenseWriterDAOSQL GetLicenseWriterDAOSQL();

        /// <summary>
        /// The collection DAO of the configured database type; a new one on every call.
        /// </summary>
        public virtual LicenseCollectionDAOSQL GetLicenseCollectionDAOSQL()
        {
            if (DAOFactory.DatabaseType == "MSSQL")
            {
                return new LicenseCollectionDAOMSSQL();
            }
            return new LicenseCollectionDAOMySQL();
        }

        //Disallow instantiation
        /// <exclude/>
        protected LicenseDAOFactory()
        {
        }
    }
}
