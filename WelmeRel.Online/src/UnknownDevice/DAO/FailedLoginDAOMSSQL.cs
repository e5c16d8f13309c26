/*
 * SQL Server variant of the failed-login DAO; adds nothing to the shared SQL logic.
 */
using Privitix.DAO;

namespace WelmeRel.Online.UnknownDevice.DAO
{
        public class FailedLoginDAOMSSQL : FailedLoginDAOSQL
        {
                public  FailedLoginDAOMSSQL()
                {
                }

        }
}
