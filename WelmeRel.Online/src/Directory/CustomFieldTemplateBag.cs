using System;
using System.Collections.Generic;

using Privitix.Serialization;
using Privitix.Web;
using Privitix.Validation.Client;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// Holds all custom field data.
	/// </summary>
	[Serialize("customFieldTemplateBag")]
	[Obsolete("Do not use! Keeping this for backward compatibility of plugins.")]
	public class CustomFieldTemplateBag : ViewBag
	{
		/// <summary>
		/// Loads a value.
		/// </summary>
		/// <param name="bEditable">Whether it is editable</param>
		/// <param name="iTemplateID">THe templatess ID</param>
		/// <param name="iDesignerID">The objects designer ID</param>
		/// <param name="templateItems">Its custom fields</param>
		public CustomFieldTemplateBag(bool bEditable, int iTemplateID, int iDesignerID, List<WelmeRel.Online.Directory.CustomFieldTemplateItemBag> templateItems)
		{
			this.Editable = bEditable;
			this.TemplateID = iTemplateID;
			this.DesignerID = iDesignerID;
			// The list is stored as given and may be null, unlike with the parameterless
			// constructor.
			this.CustomFieldTemplateItems = templateItems;
		}

		public CustomFieldTemplateBag()
		{
			// This starts with an empty list, so a default-built bag serializes an empty list
			// rather than null.
			this.CustomFieldTemplateItems = new List<WelmeRel.Online.Directory.CustomFieldTemplateItemBag>();
		}
		
		/// <summary>
		/// This property has no summary. It is serialized under the key "editable".
		/// </summary>
		[Serialize("editable")]
		public bool Editable
		{
			get;
			set;
		}
		/// <summary>
		/// The ID of the templte.
		/// </summary>
		[Serialize("templateID")]
		public int TemplateID
		{
			get;
			set;
		}
		
		/// <summary>
		/// The id of the desinger
		/// </summary>
		[Serialize("designerID")]
		public int DesignerID
		{
			get;
			set;
		}

		/// <summary>
		/// Gets its fields.
		/// </summary>
		[Serialize("customFieldTemplateItems")]
		public List<CustomFieldTemplateItemBag> CustomFieldTemplateItems
		{
			get;
			set;
		}
	}
}
