using System;

using Privitix.Serialization;
using Privitix.Web;
using Privitix.Validation.Client;


namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// Custom field value bag, which not only contains the ID,
	/// label, type etc... but also the actual value as DefaultValue.
	/// </summary>
	[Serialize]
	[Obsolete("Do not use! Keeping this for backward compatibility of plugins.")]
	public class CustomFieldTemplateValueItemBag : CustomFieldTemplateItemBag
	{
		/// <summary>
		/// Default values, non value.
		/// </summary>
		public CustomFieldTemplateValueItemBag()
		{
		}

		/// <summary>
		/// Stores a value, tells whether it has a value for a certain template.
		/// </summary>
		/// <param name="iTemplateItemID">The templates ID</param>
		/// <param name="iDesignerItemID">The designers ID</param>
		/// <param name="iTemplateID">The bags ID</param>
		/// <param name="strType">Type</param>
		/// <param name="strLabel">Label</param>
		/// <param name="strDefaultValue">Defaults</param>
		/// <param name="bVisible">Visible</param>
		/// <param name="bRequired">Required</param>
		/// <param name="bValue">Whether it has a value or wasn't cretaed yet.</param>
		public CustomFieldTemplateValueItemBag(int iTemplateItemID, int iDesignerItemID, int iTemplateID, string strType, string strLabel, string strDefaultValue,bool bVisible, bool bRequired, bool bValue) : base(iTemplateItemID, iDesignerItemID, iTemplateID, strType, strLabel, strDefaultValue, bVisible, bRequired)
		{
			// HasValue separates fields that hold a stored value from ones that only carry
			// designer defaults.
			this.HasValue = bValue;
		}

		/// <summary>
		/// A copy made without a flag is marked as having no value.
		/// </summary>
		public CustomFieldTemplateValueItemBag(CustomFieldTemplateItemBag bag) : this(bag, false)
		{
		}

		/// <summary>
		/// Creates a bag from another.
		/// </summary>
		/// <param name="bag"></param>
		/// <param name="bValue"></param>
		public CustomFieldTemplateValueItemBag(
			CustomFieldTemplateItemBag bag,
			bool bValue)
			: base(bag.TemplateItemID, bag.DesignerItemID, bag.TemplateID, bag.Type, bag.Label, bag.DefaultValue,
					bag.Visible, bag.Required)
		{
			// The fields are copied one by one from the given bag. A null bag throws before this
			// body runs.
			this.HasValue = bValue;
		}
		

		/// <summary>
		/// Whether this custom field has indeed a value (sort of) for a template.
		/// </summary>
		[Serialize]
		public bool HasValue
		{
			get;
			set;
		}
	}
	
	/// <summary>
	/// Bag for a custom field
	/// </summary>
	[Serialize]
	[Obsolete("Do not use! Keeping this for backward compatibility of plugins.")]
	public class CustomFieldTemplateItemBag : ViewBag
	{
		/// <summary>
		/// Initializes a bag with a value
		/// </summary>
		/// <param name="iTemplateItemID">Template ID</param>
		/// <param name="iDesignerItemID">Designer id</param>
		/// <param name="iTemplateID">Custom bag id</param>
		/// <param name="strType">Type</param>
		/// <param name="strLabel">Label</param>
		/// <param name="strDefaultValue">Defaults</param>
		/// <param name="bVisible">Visible</param>
		/// <param name="bRequired">Required</param>
		public CustomFieldTemplateItemBag(int iTemplateItemID, int iDesignerItemID, int iTemplateID, string strType, string strLabel, string strDefaultValue, bool bVisible, bool bRequired)
		{
			// The parameter order is template item ID, designer item ID, then template ID, which
			// differs from the order of these assignments. Check positions when calling.
			this.TemplateItemID = iTemplateItemID;
			this.TemplateID = iTemplateID;
			this.DesignerItemID = iDesignerItemID;
			this.Type = strType;
			this.Label = strLabel;
			this.DefaultValue = strDefaultValue;
			this.Visible = bVisible;
			this.Required = bRequired;
		}
		/// <summary>
		/// Default value
		/// </summary>
		public CustomFieldTemplateItemBag(){	
		}

		/// <summary>
		/// Its templates ID
		/// </summary>
		[Serialize("templateItemID"), Required]
		public int TemplateItemID
		{
			// This is marked Required for validation, yet the manager passes 0 for items that are
			// not stored yet.
			get;
			set;
		}
		
		/// <summary>
		/// Designers ID
		/// </summary>
		[Serialize ("designerItemID")]
		public int DesignerItemID
		{
			get;
			set;
		}
		
		/// <summary>
		/// Templates ID
		/// </summary>
		[Serialize ("templateID")]
		public int TemplateID
		{
			get;
			set;
		}
		
		/// <summary>
		/// Its type
		/// </summary>
		[Serialize] public string Type
		{
			get;
			set;
		}

		/// <summary>
		/// Its label
		/// </summary>
		[Serialize]
		public string Label
		{
			get;
			set;
		}
		
		/// <summary>
		/// Default values
		/// </summary>
		[Serialize]
		public string DefaultValue
		{
			get;
			set;
		}

		/// <summary>
		/// Whether it is visible.
		/// </summary>
		[Serialize ("visible")]
		public bool Visible
		{
			get;
			set;
		}

		/// <summary>
		/// Whether it is required.
		/// </summary>
		[Serialize ("required")]
		public bool Required
		{
			get;
			set;
		}

	}
}
