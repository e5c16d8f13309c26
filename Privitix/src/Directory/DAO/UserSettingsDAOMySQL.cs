/*
 * MySQL variant of the user settings object, with no behavior of its own.
 */
using System.Data.Common;
using NLog;

namespace Privitix.Directory.DAO
{
    public class UserSettingsDAOMySQL : UserSettingsDAOSQL
    {
        public UserSettingsDAOMySQL()
            : base()
        { }
    }
}
