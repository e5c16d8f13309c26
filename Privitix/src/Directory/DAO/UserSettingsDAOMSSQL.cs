/*
 * MSSQL variant of the user settings object, with no behavior of its own.
 */
using System.Data.SqlClient;
using NLog;

namespace Privitix.Directory.DAO
{
    public class UserSettingsDAOMSSQL : UserSettingsDAOSQL
    {
        public UserSettingsDAOMSSQL()
            : base()
        { }
    }
}
