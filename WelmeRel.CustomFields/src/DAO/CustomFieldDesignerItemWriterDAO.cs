using System;
using System.Collections.Generic;

using Privitix.Collections;

using Privitix.DAO;

namespace WelmeRel.CustomFields.DAO 
{
	/// <summary>
	/// Data access for custom field designer items.
	/// </summary>
	public class CustomFieldDesignerItemWriterDAO : DAOItem
	{
        private static readonly string TABLE_NAME = "custom_field_designer_item";

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public CustomFieldDesignerItemWriterDAO()
			: base(TABLE_NAME)
		{
		}

		#endregion

		#region DAOBase Overrides

		/// <summary>
		/// Get DAO BO Type
		/// returns System.String
		///	Description: Contains the BO's full namespace/classname.
		///	Database: VARCHAR
		///	
		///	Should be overridden to return empty string.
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

		/// <summary>
		/// Loads the object by designer item ID
		/// </summary>
		/// <param name="iDesignerItemID">Specifies which row to load.</param>
		public override void LoadByID(int iDesignerItemID)
		{
			// The key column is designer_item_id, not a generic id column.
			this.Fill("SELECT * FROM " + TABLE_NAME + " WHERE designer_item_id = '" + iDesignerItemID + "'");
		}

		/// <summary>
		/// Loads the object by label and designer ID.
		/// </summary>
		/// <param name="strLabel">The label of the item to load.</param>
		/// <param name="iDesignerID">The designer the item belongs to.</param>
		public void LoadByLabelAndDesignerID(string strLabel, int iDesignerID)
		{
			// The label is escaped because it is quoted into the SQL. The designer ID is an int
			// and needs no escaping.
			this.Fill("SELECT * FROM " + TABLE_NAME + " WHERE field_label = '"
				+ DAOBase.EscapeString(strLabel) + "' AND designer_id = '" + iDesignerID + "'");
		}
        
        /// <summary>
		/// 1. Get/set column data
		/// </summary>
		public int Designer_ID
		{
			get { return GetInteger("designer_id"); }
			set { SetInteger("designer_id", value); }
		}

        /// <summary>
		/// 3. Get/set column data
		/// </summary>
		public string Type
		{
			get { return GetString("type"); }
			set { SetString("type", value); }
		}

        /// <summary>
		/// 4. Get/set column data
		/// </summary>
		public string Label
		{
			get { return GetString("field_label"); }
			set { SetString("field_label", value); }
		}

        /// <summary>
		/// 5. Get/set column data
		/// </summary>
		public string DefaultValue
		{
			get { return GetString("default_value"); }
			set { SetString("default_value", value); }
		}
        #endregion

        /// <summary>
        /// Removes every item of the designer whose ID is not in itemsNotToRemove. An empty list
        /// removes all of them, the same as DeleteAllItemsFromDesigner.
        /// </summary>
        public void DeleteAllItemsExcept(int iDesignerID, List<int> itemsNotToRemove)
        {
            List<int> lstItemIDs = new List<CustomFieldDesignerItemBag>(
                               new CustomFieldDesignerItemReader().GetCustomFieldDesignerItems(iDesignerID)
                               ).ConvertAll<int>(delegate(CustomFieldDesignerItemBag item)
                               {
                                   return item.ID;
                               });

            lstItemIDs.RemoveAll(delegate(int id)
            {
                return itemsNotToRemove.Contains(id);
            });

            removeItems(lstItemIDs);
        }

        public void DeleteAllItemsFromDesigner(int iDesignerID)
        {
            List<int> lstItemIDs = new List<CustomFieldDesignerItemBag>(
                               new CustomFieldDesignerItemReader().GetCustomFieldDesignerItems(iDesignerID)
                               ).ConvertAll<int>(delegate(CustomFieldDesignerItemBag item)
                               {
                                   return item.ID;
                               });

            removeItems(lstItemIDs);
        }

        /// <summary>
        /// Order: template items that reference the designer items first, then the designer items,
        /// then their template rows. An empty input issues no queries.
        /// </summary>
        private void removeItems(IEnumerable<int> lstToRemove)
        {
            if (!lstToRemove.IsEmpty())
            {
                CustomFieldTemplateItemReader reader = new CustomFieldTemplateItemReader();
                // Template items are looked up before the designer items they reference are
                // deleted.
                List<int> lstTemplateItemsIds = new List<int>(reader.GetAffectedTemplateItems(lstToRemove));
                new CustomFieldTemplateItemWriter().DeleteItems(lstTemplateItemsIds);

                ExecuteNonQuery("DELETE FROM custom_field_designer_item WHERE designer_item_id IN " + DAOBase.BuildWhereInSQLString<int>(lstToRemove));

                // Template rows are keyed by the writer class's full type name. Renaming or moving
                // that class stops these rows from matching.
                ExecuteNonQuery("DELETE FROM template WHERE object_type = '" + typeof(CustomFieldDesignerItemWriter).FullName +
                                "' AND object_id IN " + DAOBase.BuildWhereInSQLString<int>(lstToRemove));                
            }
        }
	}
}
