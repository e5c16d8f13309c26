/*
 * Writes one row of custom_field_value, which holds a string value and a namespace for a pair of
 * template item and object. A row can be loaded by its own custom_field_value_id or by the
 * template_item_id and object_id pair. The properties then read and set columns through the
 * DAOItem helpers.
 */
using Privitix.DAO;

namespace WelmeRel.CustomFields.DAO
{
    public class CustomFieldValueWriterDAO : DAOItem
    {
        private static readonly string TABLE_NAME = "custom_field_value";

        public CustomFieldValueWriterDAO()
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

        public override void LoadByID(int iCustomFieldValueID)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE custom_field_value_id = " + iCustomFieldValueID);
        }

        /// <summary>
        /// Load a record based on FK constraint (Object_id + TemplateItemID)
        /// </summary>
        /// <param name="iTemplateItemID"></param>
        /// <param name="iObjectID"></param>
        public void LoadCustomFieldValue(int iTemplateItemID, int iObjectID)
        {
            // Filters on both keys, so a caller can load the existing value of one field on one
            // object before changing it.
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE template_item_id = " + iTemplateItemID + " AND object_id = " + iObjectID);
        } 
        #endregion


        #region Public properties

        public int ObjectID
        {
            get { return GetInteger("object_id"); }
            set { SetInteger("object_id", value); }
        }

        public int TemplateItemID
        {
            get { return GetInteger("template_item_id"); }
            set { SetInteger("template_item_id", value); }
        }

        public string Namespace
        {
            get { return GetString("namespace"); }
            set { SetString("namespace", value); }
        }

        public string Value
        {
            get { return GetString("value"); }
            set { SetString("value", value); }
        }

        #endregion
    }
}
