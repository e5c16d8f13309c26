/*
 * Supplies SQL Server and MySQL variants of the application reader, both using the shared SQL
 * unchanged.
 */
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    public class ApplicationReaderDAOMSSQL : ApplicationReaderDAOSQL
    {
        public ApplicationReaderDAOMSSQL()
        {
        }
    }

    public class ApplicationReaderDAOMySQL : ApplicationReaderDAOSQL
    {
        public ApplicationReaderDAOMySQL()
        {
        }
    }
}
