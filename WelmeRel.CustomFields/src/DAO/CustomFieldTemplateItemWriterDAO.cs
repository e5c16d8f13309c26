using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Collections;

namespace WelmeRel.CustomFields.DAO
{
	/// <summary>
	/// Writes rows of custom_field_template_item. One instance maps one row, loaded either by
	/// template item ID or by a designer item and template pair.
	/// </summary>
	public class CustomFieldTemplateItemWriterDAO : DAOItem
	{
		static readonly string TABLE_NAME = "custom_field_template_item";

		public CustomFieldTemplateItemWriterDAO()
			: base(TABLE_NAME)
		{
		}

		/// <summary>
		/// Always returns an empty string and discards any assigned value.
		/// </summary>
		public override string BOType
		{
			get { return String.Empty; }
			set { }
		}

		public override void LoadByID(int iTemplateItemID)
		{
			Fill("SELECT * FROM " + TABLE_NAME + " WHERE template_item_id = " + iTemplateItemID);
		}

		public void LoadByDesignerItemIDAndCustomFieldTemplateID(
			int iDesignerItemID, int iCustomFieldTemplateID)
		{
			Fill("SELECT * FROM " + TABLE_NAME +
				 " WHERE designer_item_id = '" + iDesignerItemID +
				 "' AND template_id = '" + iCustomFieldTemplateID + "'");
		}

		public int Template_ID
		{
			get { return GetInteger("template_id"); }
			set { SetInteger("template_id", value); }
		}

		public int DesignerItemID
		{
			get { return GetInteger("designer_item_id"); }
			set { SetInteger("designer_item_id", value); }
		}

		public bool Visible
		{
			get { return GetBool("visible"); }
			set { SetBool("visible", value); }
		}

		public bool Required
		{
			get { return GetBool("required"); }
			set { SetBool("required", value); }
		}

		public string DefaultValue
		{
			get { return GetString("default_value"); }
			set { SetString("default_value", value); }
		}

		/// <summary>
		/// Removes all Customfields from a template, except those in the list
		/// </summary>
		/// <param name="itemsNotToRemove"></param>
		public void DeleteAllItemsExcept(int iTemplateID, List<int> itemsNotToRemove)
		{
			// Get a list of all items
			// (we need to call convert here as we only reteive the Customfield ID's)
			List<int> lstTemplateItemIDs =
				new List<CustomFieldTemplateItemBag>
				(
					new CustomFieldTemplateItemReader().
						GetCustomFieldTemplateItemsByTemplateID(iTemplateID)
				).ConvertAll<int>(delegate(CustomFieldTemplateItemBag item) { return item.ID; });

			// Exclude the items we don't want to remove.
			lstTemplateItemIDs.RemoveAll(delegate(int id) { return itemsNotToRemove.Contains(id); });

			// Delete the rest.
			removeItems(lstTemplateItemIDs);
		}

		/// <summary>
		/// Deletes all items from a specific template.
		/// </summary>
		/// <param name="iTemplateID"></param>
		public void DeleteAllItemsFromTemplate(int iTemplateID)
		{
			// Get a list of all items
			// (we need to call convert here as we only reteive the Customfield ID's)
			List<int> lstTemplateItemIDs =
				new List<CustomFieldTemplateItemBag>
				(
					new CustomFieldTemplateItemReader().
						GetCustomFieldTemplateItemsByTemplateID(iTemplateID)
				).ConvertAll<int>(delegate(CustomFieldTemplateItemBag item) { return item.ID; });

			// Remove all items
			removeItems(lstTemplateItemIDs);
		}

		/// <summary>
		/// Deletes the given template item IDs along with their rows in the template table. An
		/// empty sequence does nothing.
		/// </summary>
		public void DeleteItems(IEnumerable<Int32> lstTemplateItemID)
		{
			removeItems(lstTemplateItemID);
		}

		private void removeItems(IEnumerable<int> lstToRemove)
		{
			// With no IDs there is nothing to match, so return before any DELETE is sent.
			if (lstToRemove.IsEmpty())
				return;

			// The same ID list is used twice: here as template_item_id, and below as object_id in
			// the template table.
			ExecuteNonQuery("DELETE FROM custom_field_template_item " +
							"WHERE template_item_id IN " + BuildWhereInSQLString(lstToRemove));
			// Template rows are matched by the writer's full type name in object_type. Renaming
			// CustomFieldTemplateItemWriter or moving it to another namespace means these rows are
			// no longer found.
			ExecuteNonQuery("DELETE FROM template " +
							"WHERE object_type = '" + typeof(CustomFieldTemplateItemWriter).FullName +
							"' AND object_id IN " + BuildWhereInSQLString(lstToRemove));
		}
	}
}
