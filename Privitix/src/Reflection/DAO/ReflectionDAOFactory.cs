using Privitix.DAO;
using Privitix.Threading;

namespace Privitix.Reflection.DAO
{
    /// <summary>
    /// Factory for creating iPose DAOs.
    /// </summary>
    public abstract class ReflectionDAOFactory : DAOFactory
    {
        /// <summary>
        /// Created once and shared; no instance is created for a database type other than MySQL or
        /// MSSQL.
        /// </summary>
        private static ReflectionDAOFactory m_daoFactory = null;

        /// <summary>
        /// Static Method to get the DAO factory.
        /// </summary>
        public static ReflectionDAOFactory GetDAOFactory()
        {
            if (m_daoFactory == null)
            {
                // Double-checked locking so that only one thread creates the factory.
                using (TimedLock.Lock(typeof(ReflectionDAOFactory), "ReflectionDAOFactory"))
                {
                    if (m_daoFactory == null)
                    {
                        string strDatabaseType = DAOFactory.DatabaseType;

                        if (strDatabaseType == "MySQL")
                        {
                            m_daoFactory = new ReflectionDAOMySQLFactory();
                        }
                        else if (strDatabaseType == "MSSQL")
                        {
                            m_daoFactory = new ReflectionDAOMSSQLFactory();
                        }
                    }
                }
            }
            // Returns null when DatabaseType matches neither supported back end.
            return m_daoFactory;
        }

        /// <summary>
        /// Generates a data access objec that can save and load TypeCollection objects to and from the database.
        /// </summary>
        /// <returns>A data access object that can save and load objects to and from the database.</returns>
        public abstract TypeCollectionDAOSQL TypeCollectionDAOSQL();

        //Disallow instantiation
        /// <exclude/>
        protected ReflectionDAOFactory()
        {
        }
    }
}
