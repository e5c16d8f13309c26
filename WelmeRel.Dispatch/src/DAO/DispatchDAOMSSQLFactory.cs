/*
 * Returns the SQL Server form of the job status DAO, which DispatchDAOFactory chooses for MSSQL.
 */
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Dispatch.DAO
{
    public class DispatchDAOMSSQLFactory : DispatchDAOFactory
    {
        public override JobStatusWriterDAO GetJobStatusWriterDAO()
        {
            return new JobStatusWriterDAOMSSQL();
        }
    }
}
