/*
 * MySQL variant of the group settings object, with no behavior of its own.
 */
using System.Data.Common;
using NLog;

namespace Privitix.Directory.DAO
{
    public class GroupSettingsDAOMySQL : GroupSettingsDAOSQL
    {
        public GroupSettingsDAOMySQL()
            : base()
        { }
    }
}
