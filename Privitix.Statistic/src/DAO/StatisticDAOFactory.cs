/*
 * Chooses one statistics DAO factory for the process from the DatabaseType app setting and keeps
 * it. Each concrete factory then creates a new usage-statistic DAO on every call. GetDAOFactory
 * builds the factory once under a lock, so later calls get the same instance. A value of "MySQL"
 * or "MSSQL" selects a factory, and any other value caches nothing and returns null.
 */
using System.Configuration;
using System.Linq;

using NLog;

using Privitix.DAO;


namespace Privitix.Statistic.DAO
{
    public abstract class StatisticDAOFactory : DAOFactory
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private static StatisticDAOFactory m_statFactory = null;

        public abstract UsageStatisticDAOSQL GetUsageStatisticDAO();



        public static StatisticDAOFactory GetDAOFactory()
        {
            m_nlog.Trace("Enter");

            // The lock keeps two threads from both seeing null and each constructing a factory.
            lock (typeof(StatisticDAOFactory))
            {
                if (m_statFactory == null)
                {
                    // The setting is read only until a factory is cached, so later changes to
                    // App.config have no effect.
                    string strDatabaseType = ConfigurationManager.AppSettings["DatabaseType"];
                    if (strDatabaseType == null)
                        throw new ConfigurationErrorsException("Unable to read DatabaseType setting from App.config.");

                    if (strDatabaseType == "MySQL")
                    {
                        m_statFactory = new StatisticMySQLDAOFactory();
                        m_nlog.Debug("DirMySQLDAOFactory constructed");
                    }
                    else if (strDatabaseType == "MSSQL")
                    {
                        m_statFactory = new StatisticMSSQLDAOFactory();
                    }
                }
            }
            m_nlog.Trace("Exit m_daoFactory = {0}", m_statFactory);
            return m_statFactory;
        }
    }
    public class StatisticMySQLDAOFactory : StatisticDAOFactory
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// A new DAO each call means callers never share one DataSet or its temporary ids.
        /// </summary>
        public override UsageStatisticDAOSQL GetUsageStatisticDAO()
        {
            return new UsageStatisticDAOMySQL();
        }
    }

    public class StatisticMSSQLDAOFactory : StatisticDAOFactory
    {
        public override UsageStatisticDAOSQL GetUsageStatisticDAO()
        {
            return new UsageStatisticDAOMSSQL();
        }
    }

}
