/*
 * MySQL variant of the user object; all behavior comes from UserDAOSQL.
 */
using System.Data.Common;
using NLog;

namespace Privitix.Directory.DAO
{
    public class UserDAOMySQL : UserDAOSQL 
    {
        public UserDAOMySQL()
            : base()
        { }
    }
}
