/*
 * Reads stored custom field values, joining each value row through its template item, designer
 * item and designer to add the field label and, in most queries, the designer's application ID.
 * Each public query method writes its SQL into m_strSQL and then returns the shared iterator, and
 * GetSqlCommand hands that same text back. The iterator is lazy, so Execute runs only when the
 * caller enumerates, and GetSqlCommand returns whatever m_strSQL holds at that moment. Rows are
 * folded into CustomFieldValueBag objects, one per run of equal value IDs.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.CustomFields.DAO
{
    public class CustomFieldValueReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Holds the SQL of the latest query method call and is shared by every method of the
        /// instance, so one instance serves one query at a time.
        /// </summary>
        private String m_strSQL;

        public CustomFieldValueBag GetCustomFieldValue(
            string strLabel, string strNamespace, int iObjectID, int iApplicationID)
        {
            this.m_strSQL = "SELECT v.*, di.field_label, d.application_id " +
             "FROM custom_field_value v " +
             "JOIN custom_field_template_item ti ON ti.template_item_id = v.template_item_id " +
             "JOIN custom_field_designer_item di ON di.designer_item_id = ti.designer_item_id " +
             "JOIN custom_field_designer d ON d.designer_id = di.designer_id " +
             "WHERE di.field_label = '" + EscapeString(strLabel) + "'" +
             " AND v.namespace = '" + EscapeString(strNamespace) + "'" +
             " AND v.object_id = " + iObjectID;

            // The first bag read is kept as a fallback; with no rows at all the method returns
            // null.
            CustomFieldValueBag toReturn = null;

            // Extra safety - make sure we dont return a value for the wrong application ID.
            // If the specific application ID cannot be found, return a value anyway.
            foreach (CustomFieldValueBag aValue in this.ExecuteGateCustomFieldValueReader())
            {
                if (toReturn == null)
                    toReturn = aValue;

                // Returning here stops the enumeration, so the remaining rows are never read. For
                // bags with application IDs 3, 8 and 5 and iApplicationID 8, the result is the
                // second bag; with iApplicationID 9 it is the first.
                if (aValue.ApplicationID == iApplicationID)
                    return aValue;
            }
            return toReturn;
        }

        public IEnumerable<CustomFieldValueBag> GetCustomFieldValueByObjectIDAndNamespace(int iObjectID, string strNamespace)
        {
            this.m_strSQL = "SELECT v.*, di.field_label, d.application_id " +
             "FROM custom_field_value v " +
             "JOIN custom_field_template_item ti ON ti.template_item_id = v.template_item_id " +
             "JOIN custom_field_designer_item di ON di.designer_item_id = ti.designer_item_id " +
             "JOIN custom_field_designer d ON d.designer_id = di.designer_id " +
             "WHERE v.object_id = " + iObjectID +
             " AND v.namespace = '" + EscapeString(strNamespace) + "'";
            return this.ExecuteGateCustomFieldValueReader();
        }

		/// <summary>
		/// Unlike GetCustomFieldValueByObjectIDAndNamespace, this also filters the designer by
		/// namespace and application, so values defined for other applications are not returned.
		/// </summary>
		public IEnumerable<CustomFieldValueBag> GetCustomFieldValuesByApplicationObjectAndNamespace(
			int iApplicationID, int iObjectID, string strNamespace)
		{
			this.m_strSQL =
				@"SELECT custom_field_value.*, custom_field_designer_item.field_label, custom_field_designer.application_id
				  FROM   custom_field_value
						 INNER JOIN custom_field_template_item
						   ON custom_field_value.template_item_id = custom_field_template_item.template_item_id
						 INNER JOIN custom_field_designer_item
						   ON custom_field_designer_item.designer_item_id = custom_field_template_item.designer_item_id
						 INNER JOIN custom_field_designer
						   ON custom_field_designer.designer_id = custom_field_designer_item.designer_id
				  WHERE  custom_field_value.object_id = " + iObjectID +
				@"
						 AND custom_field_value.namespace = '" + EscapeString(strNamespace) + @"'
						 AND custom_field_designer.namespace = '" + EscapeString(strNamespace) + @"'
						 AND custom_field_designer.application_id = " + iApplicationID;

			return this.ExecuteGateCustomFieldValueReader();
		}

		/// <summary>
		/// No application_id column is selected here, so bags get application ID 0 when
		/// ContainColumn reports that column absent.
		/// </summary>
		public IEnumerable<CustomFieldValueBag> GetCustomFieldValuesByTemplateItemID(int iTemplateItemID)
		{
			this.m_strSQL =
				@"SELECT custom_field_value.*, custom_field_designer_item.field_label
				  FROM   custom_field_value
						 INNER JOIN custom_field_template_item
						   ON custom_field_value.template_item_id = custom_field_template_item.template_item_id
						 INNER JOIN custom_field_designer_item
						   ON custom_field_designer_item.designer_item_id = custom_field_template_item.designer_item_id
						 INNER JOIN custom_field_designer
						   ON custom_field_designer.designer_id = custom_field_designer_item.designer_id
				  WHERE custom_field_value.template_item_id = " + iTemplateItemID;

			return this.ExecuteGateCustomFieldValueReader();
		}

        /// <summary>
        /// Folds consecutive rows sharing a custom_field_value_id into one bag built from the first
        /// row of the run. For IDs 5, 5, 7 it loads 5, skips the second 5, yields 5 when 7 arrives,
        /// then yields 7 after the loop. Equal IDs that are not adjacent give separate bags.
        /// </summary>
        protected virtual IEnumerable<CustomFieldValueBag> ExecuteGateCustomFieldValueReader()
        {
            CustomFieldValueBag aData  = null;

            int iValueID         = 0;
            int iTemplateItemID  = 0;
            int iObjectID        = 0;
            string strNamespace  = " ";
            string strValue      = " ";
            string strLabel      = null;
            int iApplicationID = 0;
			
            foreach (IDataReader dR in Execute())
            {
                // Zero marks that no row has been loaded yet, so the first row fills the pending
                // fields.
                if (iValueID == 0)
                {
                    iValueID            = GetInteger(dR, "custom_field_value_id");
                    iTemplateItemID     = GetInteger(dR, "template_item_id");
                    iObjectID           = GetInteger(dR, "object_id");
                    // Interning makes repeated namespace and label strings share one instance
                    // across all the bags built.
                    strNamespace        = string.Intern( GetString(dR, "namespace") );
                    strLabel            = ContainColumn("field_label") ? string.Intern( GetString("field_label") ) : null;
                    strValue            = GetString(dR, "value");
					iApplicationID      = ContainColumn("application_id") ? GetInteger(dR, "application_id") : 0;
                }

                //custom_field_value_id == ValueID means we're against a id that has multiple labels. (not picking up unique items)
                if (iValueID != GetInteger(dR, "custom_field_value_id"))
                {
                    // The bag is built from the pending fields before they are overwritten by the
                    // current row.
                    aData = new CustomFieldValueBag(iValueID, iTemplateItemID,
                        iObjectID, strNamespace, strValue, strLabel, iApplicationID);
                    yield return aData;

                    iValueID            = GetInteger(dR, "custom_field_value_id");
                    iTemplateItemID     = GetInteger(dR, "template_item_id");
                    iObjectID           = GetInteger(dR, "object_id");
                    strNamespace        = string.Intern(GetString(dR, "namespace"));
                    strLabel            = ContainColumn("field_label") ? string.Intern(GetString("field_label")) : null;
                    strValue            = GetString(dR, "value");
					iApplicationID      = ContainColumn("application_id") ? GetInteger(dR, "application_id") : 0;
                }
            }

            // Without this the last pending value would be dropped; an empty result leaves
            // iValueID at 0 and yields nothing.
            if (iValueID != 0)
            {
				// The last item, yield.
                aData = new CustomFieldValueBag(iValueID, iTemplateItemID,
					iObjectID, strNamespace, strValue, strLabel, iApplicationID);
                yield return aData;
            }
        }

        /// <summary>
        /// Returns whatever SQL the most recent query method stored, or null if none has run yet.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return this.m_strSQL;
        }
    }
}
