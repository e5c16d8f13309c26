/*
 * MySQL version of the application search object; it adds a helper that wraps a DataRow in an
 * ApplicationDAOMySQL.
 */
using System.Data;
using NLog;

namespace Privitix.Directory.DAO
{
    public class ApplicationSearchDAOMySQL : ApplicationSearchDAOSQL
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        public ApplicationSearchDAOMySQL() : base()
        {}

        /// <summary>
        /// Each call returns a new object built from the given row.
        /// </summary>
        protected ApplicationDAOSQL CreateApplicationDAO(DataRow row)
        {
            return new ApplicationDAOMySQL(row);
        }
    }
}
