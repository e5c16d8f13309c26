/*
 * Another status reader DAO variant with no members beyond DriverIDStatusReaderDAO.
 */
using System.Data.SqlClient;
using Privitix.DAO;

namespace WelmeRel.Online.DriverID.DAO
{
    internal class DriverIDStatusReaderDAOMySQL : DriverIDStatusReaderDAO
    {
        public DriverIDStatusReaderDAOMySQL()
        {
        }
    }
}
