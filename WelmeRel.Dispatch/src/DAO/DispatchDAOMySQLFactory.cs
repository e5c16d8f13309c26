using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Dispatch.DAO
{
    /// <summary>
    /// Class for accessing database of type MySql
    /// </summary>
    public class DispatchDAOMySQLFactory : DispatchDAOFactory
    {
        /// <summary>
        /// Gives the MySQL variant, which uses LIMIT 1.
        /// </summary>
        public override JobStatusWriterDAO GetJobStatusWriterDAO()
        {
            return new JobStatusWriterDAOMySQL();
        }
    }
}
