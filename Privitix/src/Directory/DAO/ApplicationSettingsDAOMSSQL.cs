/*
 * MSSQL variant of the application settings object; all behavior comes from
 * ApplicationSettingsDAOSQL.
 */
using System.Data.Common;
using NLog;

namespace Privitix.Directory.DAO
{
    public class ApplicationSettingsDAOMSSQL : ApplicationSettingsDAOSQL
    {
        public ApplicationSettingsDAOMSSQL()
            : base()
        { }
    }
}
