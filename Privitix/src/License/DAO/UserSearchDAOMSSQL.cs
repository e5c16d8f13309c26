/*
 * MSSQL user search created by LicenseMSSQLDAOFactory; adds nothing to UserSearchDAOSQL.
 */
namespace Privitix.License.DAO
{
    public class UserSearchDAOMSSQL : UserSearchDAOSQL
    {
    }
}
