/*
 * MySQL counterpart of the application data-access object; both constructors pass straight on to
 * ApplicationDAOSQL, so all loading and storing logic lives in that base class.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using NLog;

namespace Privitix.Directory.DAO
{
    public class ApplicationDAOMySQL : ApplicationDAOSQL
    {
        public ApplicationDAOMySQL()
            : base()
        { }

        /// <summary>
        /// Builds the object from a DataRow by handing the row on unchanged to the base
        /// constructor.
        /// </summary>
        public ApplicationDAOMySQL(DataRow dataRow)
            : base(dataRow)
        { }

    }
}
