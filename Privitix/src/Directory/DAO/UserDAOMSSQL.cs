/*
 * MSSQL variant of the user object; all behavior comes from UserDAOSQL.
 */
namespace Privitix.Directory.DAO
{
    public class UserDAOMSSQL : UserDAOSQL
    {
        public UserDAOMSSQL()
            : base()
        { }
    }
}
