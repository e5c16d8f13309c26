/*
 * MSSQL license writer created by LicenseMSSQLDAOFactory; adds nothing to LicenseWriterDAOSQL.
 */
namespace Privitix.License.DAO
{
    public class LicenseWriterDAOMSSQL : LicenseWriterDAOSQL
    {
    }
}
