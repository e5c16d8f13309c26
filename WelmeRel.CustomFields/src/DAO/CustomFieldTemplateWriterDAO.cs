/*
 * Writes one row of custom_field_template, loaded by template_id, and exposes its designer_id
 * column through the DAOItem get and set helpers.
 */
using Privitix.DAO;

namespace WelmeRel.CustomFields.DAO
{
    public class CustomFieldTemplateWriterDAO : DAOItem
    {
        private static readonly string TABLE_NAME = "custom_field_template";

        public CustomFieldTemplateWriterDAO()
            : base(TABLE_NAME)
        {
        }
        #region Overriden propertes

        /// <summary>
        /// Always empty; any assigned value is discarded.
        /// </summary>
        public override string BOType
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        #endregion

        #region Overriden methods

        public override void LoadByID(int iTemplateID)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE template_id = " + iTemplateID);
        }
        #endregion


        #region Public properties

		public int Designer_ID
		{
			get { return GetInteger("designer_id"); }
			set { SetInteger("designer_id", value); }
		}

        #endregion
    }
}
