using System.Collections.Generic;
using Privitix.Functional.Linq;
using Privitix.DAO;
using System;

using WelmeRel.CustomFields.Bags;

namespace WelmeRel.CustomFields.Managers {
	/// <summary>
	/// This class is the base manager for managers with object specific implementations of updating custom fields in batches.
	/// </summary>
	public abstract class CustomFieldBatchUpdateManager : CustomFieldManager
	{
		#region Constructors

		/// <summary>
		/// Default constructor for derived manager
		/// </summary>
		/// <param name="iAppID">A valid appplication ID.</param>
		/// <param name="strNamespace">The namespace to use when fetching custom field values.</param>
		protected CustomFieldBatchUpdateManager(int iAppID, string strNamespace)
            : base(iAppID, strNamespace)
        {
        }

		#endregion

        #region Methods

		/// <summary>
		/// Updates a custom fields value base don its label.
		/// </summary>
		/// <param name="strLabel">The label of the custom field to update.</param>
		/// <param name="lstCustomFields">A list of the objects to update a custom field for and its value if any.</param>
		/// <returns>True upon success. Otherwise false.</returns>
		public bool BatchUpdateLabel(string strLabel, List<CustomFieldUpdateBag> lstCustomFields)
        {
            string strLabelDB;
            // Returns the designer item ID taken from the template item, or 0 when the label or
            // its template item could not be resolved.
            int iDesignerItemID = m_doUpdateLabel(strLabel, lstCustomFields, out strLabelDB);
            if (iDesignerItemID > 0)
            {
                // By now each bag's value under strLabel has been replaced by its converted,
                // stored form.
                BatchUpdateCompleted(strLabel, strLabelDB, lstCustomFields, iDesignerItemID);
                return true;
            }

            // strLabelDB is the caller's label when the designer has no such field, and the stored
            // label when only the template item was missing.
            BatchUpdateFailed(strLabelDB, lstCustomFields);
            return false;
        }

		/// <summary>
		/// Called when a batch update have completed.
		/// </summary>
		/// <param name="strOriginalLabel">The label used to update with.</param>
		/// <param name="strLabelDB">The resolved label from database.</param>
		/// <param name="lstCustomFields">A list of the objects to update a custom field for and its value if any.</param>
		/// <param name="iDesignerItemID">The id of the designer item.</param>
		protected abstract void BatchUpdateCompleted(string strOriginalLabel, string strLabelDB, List<CustomFieldUpdateBag> lstCustomFields, int iDesignerItemID);

		/// <summary>
		/// Called if the batch update failed.
		/// </summary>
		/// <param name="strLabel">The failed label.</param>
		/// <param name="lstCustomFields">A list of the objects to update a custom field for and its value if any.</param>
		protected abstract void BatchUpdateFailed(string strLabel, List<CustomFieldUpdateBag> lstCustomFields);

		/// <summary>
		/// Tries to update all supplied custom fields objects values to the alread existing templates if any.
		/// </summary>
		/// <param name="strLabel">The label of the custom field to update.</param>
		/// <param name="lstCustomFields">A list of the objects to update a custom field for and its value if any.</param>
		/// <param name="strLabelDB">Outputs the label resolved from database.</param>
		/// <returns>The designer item id on success. On failure 0.</returns>
		int m_doUpdateLabel(string strLabel, List<CustomFieldUpdateBag> lstCustomFields, out string strLabelDB)
		{
			string strType, strDefaultValue, strChoices;
			int iOUTTemplateItemID, iOUTDesignerItemID;

			strLabelDB = m_resolveCustomFieldDesignerAndTemplate(strLabel, out iOUTTemplateItemID, out iOUTDesignerItemID, out strType, out strDefaultValue, out strChoices);

			// We could not resolve the custom field.
			if ((iOUTDesignerItemID <= 0) || (iOUTTemplateItemID <= 0))
				return 0;

			// Commit is reached only after every object has been written, so the batch is applied
			// as one transaction.
			using (AutoTransaction serializeTransaction = new AutoTransaction())
			{
				foreach (CustomFieldUpdateBag cfi in lstCustomFields)
				{
					CustomFieldValueReader cr = new CustomFieldValueReader();
					// Stored values are read per object, one query for each bag in the list.
					List<CustomFieldValueBag> objCustomFieldValueBags = cr.GetCustomFieldValueByObjectIDAndNamespace(cfi.ObjectID, Namespace).ToList();

					int iCustomFieldValueID = -1;
					// We try to find a corresponding value.
					foreach (CustomFieldValueBag cfv in objCustomFieldValueBags)
					{
						// Stored values carry the label from the database, while the bag
						// dictionary is keyed by the caller's label, so both labels are used.
						if (cfv.FieldLabel.Equals(strLabelDB, StringComparison.InvariantCultureIgnoreCase))
						{
							iCustomFieldValueID = cfv.ID;
							// Only the first matching value is updated or removed.
							break;
						}
					}

					// If we found one we load it.
					CustomFieldValueWriter cfvw = new CustomFieldValueWriter();
					// Empty or null input never creates a row. It only removes a value that
					// already exists.
					if (iCustomFieldValueID != -1)
					{
						cfvw.LoadByID(iCustomFieldValueID);
					}
					else if (!string.IsNullOrEmpty(cfi.CustomFields[strLabel]))
					{
						cfvw.Namespace = Namespace;
						cfvw.ObjectID = cfi.ObjectID;
						cfvw.TemplateItemID = iOUTTemplateItemID;
					}
					if (!string.IsNullOrEmpty(cfi.CustomFields[strLabel]))
					{
						// The converted value is written back into the caller's bag as well as
						// stored.
						cfi.CustomFields[strLabel] = m_getValue(cfi.CustomFields[strLabel], strType, strDefaultValue, strChoices);
						cfvw.Value = cfi.CustomFields[strLabel];
						cfvw.Update();
					}
					else
					{
						// Only a loaded, existing value can be removed. A writer that was never
						// filled is left untouched.
						if (!cfvw.IsNew)
						{
							cfvw.Remove();
							cfvw.Update();
						}
					}
					
				}

				serializeTransaction.Commit();
			}

			// This is the template item's designer item ID, not the ID of the designer item found
			// by label.
			return iOUTDesignerItemID;
		}

		/// <summary>
		/// Converts an input value to the value to store for the given type of custom field.
		/// </summary>
		/// <param name="strInputValue">The custom field values that's about to be inserted.</param>
		/// <param name="strType">The type of custom field the value belong to.</param>
		/// <param name="strDefaultValue">The value that should be used if the strInputValue is empty.</param>
		/// <param name="strChoices">If the type if custom field is "list" this contains the current choices. Otherwise empty.</param>
		/// <returns>The value to store.</returns>
		private string m_getValue(string strInputValue, string strType, string strDefaultValue, string strChoices)
		{
			// Type names match case-insensitively. Types other than list and checkbox are stored
			// exactly as entered.
			switch (strType.ToLowerInvariant())
			{
				case "list":
					return Util.ToListValue(strInputValue, strDefaultValue, strChoices);
				case "checkbox":
					// Return the checkbox value
					return Util.ToCheckboxValue(strInputValue, strDefaultValue);
				default:
					return strInputValue;
			}
		}
   
		/// <summary>
		/// Fills in all the out parameters if a custom field exist within the supplied custom field designer.
		/// </summary>
		/// <param name="strLabel">The label of the custom field to get information about.</param>
		/// <param name="cftiwID">A out parameter which return the corresponding template item if any.</param>
		/// <param name="iDesignerItemID">The resolved ID of the designer item. If the label could not be found within the designer the ID will be 0</param>
		/// <param name="strType">The type of custom field resolved</param>
		/// <param name="strDefaultValue">The default value resolved.</param>
		/// <param name="strChoices">If the custom field is of type list it will return the options, otherwise empty.</param>
		/// <returns>The label resolved from db. If it could not be resolved the original label is returned.</returns>
		string m_resolveCustomFieldDesignerAndTemplate(string strLabel, out int cftiwID, out int iDesignerItemID, out string strType, 
														out string strDefaultValue, out string strChoices)
		{
			// Outputs are set first so that the early return leaves zeros and empty strings, which
			// the caller treats as failure.
			iDesignerItemID = cftiwID = 0;
			strType = strDefaultValue = strChoices = string.Empty;

			CustomFieldDesignerItemWriter cfdiw = new CustomFieldDesignerItemWriter();
			cfdiw.LoadByLabelAndDesignerID(strLabel, Designer.ID);

			// We could not find any custom field by the specified label.
			if (cfdiw.ID <= 0)
				return strLabel;


			CustomFieldTemplateItemReader cftir = new CustomFieldTemplateItemReader();
			CustomFieldTemplateItemWriter cftiw = new CustomFieldTemplateItemWriter();
			// Only the first affected template item is used, even if several reference this
			// designer item.
			foreach (int iTemplateID in cftir.GetAffectedTemplateItems(new int[] { cfdiw.ID }))
			{
				cftiw.LoadByID(iTemplateID);
				break;
			}

			cftiwID = cftiw.ID;
			iDesignerItemID = cftiw.DesignerItemID;
			strType = cfdiw.Type;
			strDefaultValue = cftiw.DefaultValue;
			// For list fields, the designer item's default_value holds the choices. The default
			// value itself comes from the template item.
			if (strType.Equals("list", StringComparison.InvariantCultureIgnoreCase))
				strChoices = cfdiw.DefaultValue;

			// Returns the label as stored, which is what stored values are matched against.
			return cfdiw.Label;
		}

		#endregion

	}
}
