/*
 * Concrete factory used when DAOFactory.DatabaseType is "MySQL", returning the MySQL variant of
 * each DAO. Every getter builds a new object on each call and caches nothing, so no state is
 * shared between the objects it hands out.
 */
using Privitix.Threading;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    public class ReportingMySQLDAOFactory : ReportingDAOFactory
    {
        public override ReportDataProviderDAOSQL GetReportDataProviderDAO()
        {
            return new ReportDataProviderDAOMySQL();
        }

        /// <summary>
        /// The report definition reader asks for one of these per query and reuses it to load the
        /// Query linked by each row's query_id.
        /// </summary>
        public override QueryReaderDAOSQL GetQueryReaderDAO()
        {
            return new QueryReaderDAOMySQL();
        }

        public override ReportDataStoreWriterDAOSQL GetReportDataStoreWriterDAO()
        {
            return new ReportDataStoreWriterDAOMySQL();
        }

        public override ReportDataProviderLogReaderDAOSQL GetReportDataProviderLogReaderDAO()
        {
            return new ReportDataProviderLogReaderDAOMySQL();
        }

        public override ReportRendererDAOSQL GetReportRendererDAO()
        {
            return new ReportRendererDAOMySQL();
        }

        public override StateManagerDAOSQL GetStateManagerDAO()
        {
            return new StateManagerDAOMySQL();
        }

        /// <summary>
        /// Internal, matching the abstract member, so callers outside this assembly cannot reach
        /// the job log DAO.
        /// </summary>
        internal override JobLogDAO GetJobLogDAO()
        {
            return new JobLogDAOMySQL();
        }

        public override SpeedQueryDataStoreDAO GetSpeedQueryStoreDAO()
        {
            return new SpeedQueryDataStoreDAOMySQL();
        }

        public override QueryStateWriterDAO GetQueryStateWriterDAO()
        {
            return new QueryStateWriterDAOMySQL();
        }
    }
}
