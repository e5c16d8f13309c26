/*
 * MySQL license reader created by LicenseMySQLDAOFactory; adds nothing to LicenseReaderDAOSQL.
 */
namespace Privitix.License.DAO
{
    public class LicenseReaderDAOMySQL : LicenseReaderDAOSQL
    {
    }
}
