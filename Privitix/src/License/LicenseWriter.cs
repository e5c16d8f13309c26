using System;

using Privitix.DAO;
using Privitix.License.DAO;

namespace Privitix.License
{
    /// <summary>
    /// Stores one licence: a licence with the same LicenseID is overwritten, otherwise a row is
    /// added. Nothing is written until Update.
    /// </summary>
    public class LicenseWriter : BOBase
    {
        public LicenseWriter(WelmeRelLicense license)
        {
            SetDaoObject(LicenseDAOFactory.GetDAOFactory().GetLicenseWriterDAOSQL());
            DAO.LoadByLicenseID(license.LicenseID);
            DAO.Write(license);
        }

        protected virtual LicenseWriterDAOSQL DAO
        {
            get { return (LicenseWriterDAOSQL)DaoBaseObject; }
        }
    }
}
