using System;

using Privitix.DAO;

namespace Privitix.License.DAO
{
    /// <summary>
    /// One row of the license table, written from a licence object.
    /// </summary>
    public abstract class LicenseWriterDAOSQL : DAOItem
    {
        private const string TABLE_NAME = "license";

        protected LicenseWriterDAOSQL()
            : base(TABLE_NAME)
        {
        }

        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE id = " + iID);
        }

        /// <summary>
        /// The Guid formats as hex digits and dashes only, so it is safe inside the quotes.
        /// </summary>
        public virtual void LoadByLicenseID(Guid licenseID)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE license_id = '" + licenseID + "'");
        }

        /// <summary>
        /// Copies the licence into the loaded row, or into a new row when none is loaded, and
        /// stores its class in bo_type so the reader can build it again.
        /// </summary>
        public virtual void Write(WelmeRelLicense license)
        {
            BOType = license.GetType().FullName;
            license.ToDataRow(BaseDataRow);
        }
    }
}
