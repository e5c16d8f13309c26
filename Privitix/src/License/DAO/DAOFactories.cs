/*
 * Provides two factories, one for MSSQL and one for MySQL, that override LicenseDAOFactory to hand
 * out that database's user search, license reader and license writer objects. Callers get them
 * through the shared SQL base types, so changing databases means changing the factory, not the
 * calling code.
 */
using Privitix.Configuration;

namespace Privitix.License.DAO
{
    /**
     * DAO Factory
     * Implementation of MSSQL DAO Factory.
     */
    public class LicenseMSSQLDAOFactory : LicenseDAOFactory
    {
        #region LicenseDAOFactory Members

        public override UserSearchDAOSQL GetUserSearchDAOSQL()
        {
            // Each call builds a new object, so callers never share one through this factory.
            return new UserSearchDAOMSSQL();
        }

        public override LicenseReaderDAOSQL GetLicenseReaderDAOSQL()
        {
            return new LicenseReaderDAOMSSQL();
        }

        public override LicenseWriterDAOSQL GetLicenseWriterDAOSQL()
        {
            return new LicenseWriterDAOMSSQL();
        }

        #endregion
    }

    /**
     * DAO Factory
     * Implementation of MySQL DAO Factory.
     */
    class LicenseMySQLDAOFactory : LicenseDAOFactory
    {

        #region LicenseDAOFactory Members

        public override UserSearchDAOSQL GetUserSearchDAOSQL()
        {
            return new UserSearchDAOMySQL();
        }

        public override LicenseReaderDAOSQL GetLicenseReaderDAOSQL()
        {
            return new LicenseReaderDAOMySQL();
        }

        public override LicenseWriterDAOSQL GetLicenseWriterDAOSQL()
        {
            return new LicenseWriterDAOMySQL();
        }

        #endregion
    }
}
