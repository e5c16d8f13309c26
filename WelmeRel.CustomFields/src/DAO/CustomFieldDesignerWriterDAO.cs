/*
 * Loads and saves one row of the custom_field_designer table through DAOItem. LoadByID or
 * LoadByApplicationIDAndNamespace fills the row, and Namespace and ApplicationID read and write
 * its columns.
 */
using Privitix.DAO;

namespace WelmeRel.CustomFields.DAO
{

    public class CustomFieldDesignerWriterDAO : DAOItem
    {
        public CustomFieldDesignerWriterDAO()
            : base(TABLE_NAME)
        {

        }

        /// <summary>
        /// Always returns an empty string, and assignments are discarded.
        /// </summary>
        public override string BOType
        {
            get { return string.Empty; }
            set { }
        }

        public override void LoadByID(int iDesignerID)
        {
            base.Fill("SELECT * FROM " + TABLE_NAME + " WHERE designer_id = " + iDesignerID);
        }

        public void LoadByApplicationIDAndNamespace(int iApplicationID, string strNamespace)
        {
            base.Fill("SELECT * FROM " + TABLE_NAME + " WHERE application_id = '" + iApplicationID + "' AND namespace = '" + EscapeString(strNamespace) + "'");
        }

        public string Namespace
        {
            get { return base.GetString("namespace"); }
            set { base.SetString("namespace", value); }
        }

        public int ApplicationID
        {
            get { return base.GetInteger("application_id"); }
            set { base.SetInteger("application_id", value); }
        }

        /// <summary>
        /// A static field, so it is set before any constructor passes it to the base class, even
        /// though it is declared after the constructor.
        /// </summary>
        private static readonly string TABLE_NAME = "custom_field_designer";
    }
}
