/*
 * MSSQL version of the application search object; its only addition is a helper that wraps a
 * result DataRow in an ApplicationDAOMSSQL.
 */
using System.Data;
using NLog;

namespace Privitix.Directory.DAO
{
    public class ApplicationSearchDAOMSSQL : ApplicationSearchDAOSQL
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public ApplicationSearchDAOMSSQL()
            : base()
        { }

        /// <summary>
        /// Each call returns a new object, and the row goes on to the ApplicationDAOSQL(DataRow)
        /// constructor through ApplicationDAOMSSQL.
        /// </summary>
        protected ApplicationDAOSQL CreateApplicationDAO(DataRow row)
        {
            return new ApplicationDAOMSSQL(row);
        }
    }
}
