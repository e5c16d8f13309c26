/*
 * Concrete factory used when DAOFactory.DatabaseType is "MSSQL", returning the MSSQL variant of
 * each DAO. Every getter constructs a new object per call and keeps nothing, so callers own what
 * they receive and no state is shared between them.
 */
using Privitix.DAO;
using Privitix.Threading;

namespace WelmeRel.Reporting.v3.DAO
{
    public class ReportingMSSQLDAOFactory : ReportingDAOFactory
    {
        public override ReportDataProviderDAOSQL GetReportDataProviderDAO()
        {
            return new ReportDataProviderDAOMSSQL();
        }

        /// <summary>
        /// ReportDefinitionReaderDAO calls this once per query and uses the reader for every row to
        /// load each definition's Query.
        /// </summary>
        public override QueryReaderDAOSQL GetQueryReaderDAO()
        {
            return new QueryReaderDAOMSSQL();
        }

        public override ReportDataStoreWriterDAOSQL GetReportDataStoreWriterDAO()
        {
            return new ReportDataStoreWriterDAOMSSQL();
        }

        public override ReportDataProviderLogReaderDAOSQL GetReportDataProviderLogReaderDAO()
        {
            return new ReportDataProviderLogReaderDAOMSSQL();
        }

        public override ReportRendererDAOSQL GetReportRendererDAO()
        {
            return new ReportRendererDAOMSSQL();
        }

        public override StateManagerDAOSQL GetStateManagerDAO()
        {
            return new StateManagerDAOMSSQL();
        }

        /// <summary>
        /// Internal, like its abstract declaration, so only this assembly can get a job log DAO.
        /// </summary>
        internal override JobLogDAO GetJobLogDAO()
        {
            return new JobLogDAOMSSQL();
        }

        public override SpeedQueryDataStoreDAO GetSpeedQueryStoreDAO()
        {
            return new SpeedQueryDataStoreDAOMSSQL();
        }

        public override QueryStateWriterDAO GetQueryStateWriterDAO()
        {
            return new QueryStateWriterDAOMSSQL();
        }
    }
}
