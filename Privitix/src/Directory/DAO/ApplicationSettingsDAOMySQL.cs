/*
 * MySQL variant of the application settings object; all behavior comes from
 * ApplicationSettingsDAOSQL.
 */
using System.Data.Common;
using NLog;

namespace Privitix.Directory.DAO
{
    public class ApplicationSettingsDAOMySQL : ApplicationSettingsDAOSQL
    {
        public ApplicationSettingsDAOMySQL()
            : base()
        { }
    }
}
