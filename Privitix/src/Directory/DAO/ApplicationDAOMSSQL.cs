/*
 * Ties the application data-access object to MSSQL; it adds no behavior and passes both
 * constructors straight on to ApplicationDAOSQL.
 */
using System.Data;

namespace Privitix.Directory.DAO
{
    public class ApplicationDAOMSSQL : ApplicationDAOSQL
    {
        public ApplicationDAOMSSQL()
            : base()
        {}

        /// <summary>
        /// Passes the row to the base constructor unchanged, so any reading of its columns happens
        /// in ApplicationDAOSQL.
        /// </summary>
        public ApplicationDAOMSSQL(DataRow dataRow)
            : base(dataRow)
        { }
    }
}
