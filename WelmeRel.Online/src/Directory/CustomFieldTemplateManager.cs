using System.Collections.Generic;
using WelmeRel.CustomFields;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// Manages the logic of the Custom Field Template.
	/// </summary>
	public class CustomFieldTemplateManager
	{
		/// <summary>
		/// Contains the necessary values to manage the templates.
		/// </summary>
		/// <param name="strNamespace">The namespace of the templates.</param>
		/// <param name="iAppID">The id of the app for the templates, -1  if there is none.</param>
		/// <param name="iCustomFieldTemplateID">The ID of the template for values.</param>
		public CustomFieldTemplateManager(string strNamespace, int iAppID, int iCustomFieldTemplateID)
		{
			// iAppID is passed to CustomFieldManager unchanged, including -1 for no application.
			this.m_strNamespace = strNamespace;
			this.m_iAppID = iAppID;
			this.m_iCustomFieldTemplateID = iCustomFieldTemplateID;
		}

		/// <summary>
		/// Gets the custom field fields for a user, listed with its values.
		/// </summary>
		[System.Obsolete("Don't use this. Instead, use the new method: GetCustomFieldTemplateBagNew()")]
		public CustomFieldTemplateBag GetCustomFieldTemplateBag()
		{
			// This follows the same logic as GetCustomFieldTemplateBagNew but returns the obsolete
			// Directory bag types. Keep the two in step.
			CustomFieldTemplateBag customFieldBag = null;

			CustomFieldManager managerCustomField = new CustomFieldManager(this.m_iAppID, this.m_strNamespace);
			// When a template loads, the items come from the designer only.
			bool bIsTemplate = managerCustomField.LoadTemplate(this.m_iCustomFieldTemplateID);
			if (bIsTemplate)
			{
				List<CustomFieldTemplateItemBag> items = new List<CustomFieldTemplateItemBag>();
				foreach (CustomFieldDesignerItemBag designerItemBag in managerCustomField.GetDesignerItems())
				{
					// Template item ID and template ID are 0 because nothing is stored yet. The
					// items start neither visible nor required.
					items.Add(new CustomFieldTemplateItemBag(0, designerItemBag.ID, 0, designerItemBag.Type, designerItemBag.Label, designerItemBag.DefaultValue, false, false));
				}
				// Both branches always mark the bag as editable.
				customFieldBag = new CustomFieldTemplateBag(true, managerCustomField.TemplateId, managerCustomField.DesignerId, items);
			}
			else
			{
				// Stored items are keyed by designer item ID. If two share one, the later item
				// overwrites the earlier.
				Dictionary<int, WelmeRel.CustomFields.CustomFieldTemplateItemBag> templateItemDictionary = new Dictionary<int, WelmeRel.CustomFields.CustomFieldTemplateItemBag>();
				foreach (WelmeRel.CustomFields.CustomFieldTemplateItemBag templateItemBag in managerCustomField.GetTemplateItems())
				{
					templateItemDictionary[templateItemBag.DesignerItemID] = templateItemBag;
				}

				List<CustomFieldTemplateItemBag> newitems = new List<CustomFieldTemplateItemBag>();
				// Every designer item yields exactly one entry. Stored items with no matching
				// designer item are dropped.
				foreach (CustomFieldDesignerItemBag designerItemBag in managerCustomField.GetDesignerItems())
				{
					string defaultValue = "";
					bool isVisible = false;
					bool isRequired = false;
					int id = 0; 
					int templateId = 0;

					// gets the values already stored
					if (templateItemDictionary.ContainsKey(designerItemBag.ID))
					{
						defaultValue = templateItemDictionary[designerItemBag.ID].DefaultValue;
						if (designerItemBag.Type == "List")
						{
							// For List fields, the designer's default is put in front of the
							// stored selection with a "SelectedItem<" marker. Example: "A,B" and
							// "B" give "A,BSelectedItem<B".
							defaultValue = designerItemBag.DefaultValue + "SelectedItem<" + defaultValue;
						}					

						isVisible = templateItemDictionary[designerItemBag.ID].Visible;
						isRequired = templateItemDictionary[designerItemBag.ID].Required;
						id = templateItemDictionary[designerItemBag.ID].ID;
						templateId = templateItemDictionary[designerItemBag.ID].TemplateID; 
					}
					// gets the values from the DesignerBag if there isn't any stored
					else
					{
						// Items with no stored value take the designer default and stay hidden and
						// not required, with both IDs 0.
						defaultValue = designerItemBag.DefaultValue;
						id = 0;
						templateId = 0;
					}


					newitems.Add(new CustomFieldTemplateItemBag(id, designerItemBag.ID, templateId, designerItemBag.Type, designerItemBag.Label, defaultValue, isVisible, isRequired));
				}
				customFieldBag = new CustomFieldTemplateBag(true, managerCustomField.TemplateId, managerCustomField.DesignerId, newitems);

			}

			return customFieldBag;
		}

		/// <summary>
		/// Gets the custom field fields for a user, listed with its values.
		/// </summary>
		public WelmeRel.CustomFields.CustomFieldTemplateBag GetCustomFieldTemplateBagNew()
		{
			WelmeRel.CustomFields.CustomFieldTemplateBag customFieldBag = null;

			CustomFieldManager managerCustomField = new CustomFieldManager(this.m_iAppID, this.m_strNamespace);
			bool bIsTemplate = managerCustomField.LoadTemplate(this.m_iCustomFieldTemplateID);
			if (bIsTemplate)
			{
				List<WelmeRel.CustomFields.CustomFieldTemplateItemBag> items = new List<WelmeRel.CustomFields.CustomFieldTemplateItemBag>();
				foreach (CustomFieldDesignerItemBag designerItemBag in managerCustomField.GetDesignerItems())
				{
					// Same as the obsolete method, with the WelmeRel.CustomFields bag types.
					items.Add(new WelmeRel.CustomFields.CustomFieldTemplateItemBag(0, designerItemBag.ID, 0, designerItemBag.Type, designerItemBag.Label, designerItemBag.DefaultValue, false, false));
				}
				customFieldBag = new WelmeRel.CustomFields.CustomFieldTemplateBag(true, managerCustomField.TemplateId, managerCustomField.DesignerId, items);
			}
			else
			{
				Dictionary<int, WelmeRel.CustomFields.CustomFieldTemplateItemBag> templateItemDictionary = new Dictionary<int, WelmeRel.CustomFields.CustomFieldTemplateItemBag>();
				foreach (WelmeRel.CustomFields.CustomFieldTemplateItemBag templateItemBag in managerCustomField.GetTemplateItems())
				{
					// A duplicate designer item ID overwrites the earlier entry, as above.
					templateItemDictionary[templateItemBag.DesignerItemID] = templateItemBag;
				}

				List<WelmeRel.CustomFields.CustomFieldTemplateItemBag> newitems = new List<WelmeRel.CustomFields.CustomFieldTemplateItemBag>();
				foreach (CustomFieldDesignerItemBag designerItemBag in managerCustomField.GetDesignerItems())
				{
					string defaultValue = "";
					bool isVisible = false;
					bool isRequired = false;
					int id = 0;
					int templateId = 0;

					// gets the values already stored
					if (templateItemDictionary.ContainsKey(designerItemBag.ID))
					{
						defaultValue = templateItemDictionary[designerItemBag.ID].DefaultValue;
						if (designerItemBag.Type == "List")
						{
							// This is the same List merge as in the obsolete method, for example
							// "A,BSelectedItem<B".
							defaultValue = designerItemBag.DefaultValue + "SelectedItem<" + defaultValue;
						}

						isVisible = templateItemDictionary[designerItemBag.ID].Visible;
						isRequired = templateItemDictionary[designerItemBag.ID].Required;
						id = templateItemDictionary[designerItemBag.ID].ID;
						templateId = templateItemDictionary[designerItemBag.ID].TemplateID;
					}
					// gets the values from the DesignerBag if there isn't any stored
					else
					{
						defaultValue = designerItemBag.DefaultValue;
						id = 0;
						templateId = 0;
					}

					newitems.Add(new WelmeRel.CustomFields.CustomFieldTemplateItemBag(id, designerItemBag.ID, templateId, designerItemBag.Type, designerItemBag.Label, defaultValue, isVisible, isRequired));
				}
				customFieldBag = new WelmeRel.CustomFields.CustomFieldTemplateBag(true, managerCustomField.TemplateId, managerCustomField.DesignerId, newitems);
			}

			return customFieldBag;
		}

		/// <summary>
		/// The namespace of the custom field.
		/// </summary>
		private string m_strNamespace;

		/// <summary>
		/// The ID of the app.
		/// </summary>
		private int m_iAppID;

		/// <summary>
		/// The ID of the template.
		/// </summary>
		private int m_iCustomFieldTemplateID;
	}
}
