/*
 * Reads and writes single rows of location_category through DAOItem, with the table name passed to
 * the base constructor. Name and CustomFieldTemplateID map to the category_name and
 * custom_field_template_id columns. LoadByID and LoadByName fill the item from a SELECT.
 * LoadByName inserts the category when it is missing.
 */
using System;
using Privitix.DAO;

namespace Privitix.Geo.DAO
{
    public class LocationCategoryWriterDAO: DAOItem
    {
        private static readonly string TABLE_NAME = "location_category";

        public LocationCategoryWriterDAO()
            : base(TABLE_NAME)
        {
        }
        public string Name
        {
            set { SetString("category_name", value); }
            get { return GetString("category_name"); }
        }
        public int CustomFieldTemplateID
        {
            set { SetInteger("custom_field_template_id", value); }
            get { return GetInteger("custom_field_template_id"); }
        }
        /// <summary>
        /// Ignores assignments and always reports an empty string.
        /// </summary>
        public override string BOType
        {
            set {  }
            get { return (string.Empty); }
        }

        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE location_category_id = " + iID);
        }
        public void LoadByName(string strName)
        {
            // Single quotes are doubled so the name fits inside a SQL literal, e.g. O'Hare becomes
            // O''Hare. A null name is concatenated as an empty string, so the query compares
            // against ''.
            string strEscapedName = strName != null ? strName.Replace("'", "''") : strName;
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE category_name = " + "'" + strEscapedName + "'");
            // When nothing matched, the item is filled with the unescaped name and template 0 and
            // then written by Update.
            if (IsBaseEmpty == true)
            {
                this.CustomFieldTemplateID = 0;
                this.Name = strName;
                Update();
            }
        }
    }
}
