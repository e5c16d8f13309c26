/*
 * Holds one designer item's ID, owning designer ID, type, label and default value as a
 * serializable view bag. The full constructor sets every property at once, while the parameterless
 * one leaves the IDs at zero and the strings null until they are assigned.
 */
#pragma warning disable 0108, 1591
using System;
using Privitix.Serialization;
using Privitix.Validation.Client;
namespace WelmeRel.Online.Directory
{
	[Serialize()]public class CustomFieldDesignerItemBag
		: Privitix.Web.ViewBag
	{
		public CustomFieldDesignerItemBag(int iDesignerItemID, int iDesignerID, string strType, string strLabel, string strDefaultValue)
		{
			DesignerItemID = iDesignerItemID;
			DesignerID = iDesignerID;
			Type = strType;
			Label = strLabel;
			DefaultValue = strDefaultValue;
		}

		public CustomFieldDesignerItemBag()
		{
		}
		private int designerItemID;
		/// <summary>
		/// Of the five properties, only this one carries Required, and it is serialized under the
		/// explicit camelCase key "designerItemID".
		/// </summary>
		[Serialize("designerItemID"), Required()]public int DesignerItemID
		{
			get	{			return designerItemID;		}
			set	{			designerItemID = value;		}
		}
		private int designerID;
		/// <summary>
		/// This ID also has an explicit key, "designerID", but it is not marked Required.
		/// </summary>
		[Serialize("designerID")]public int DesignerID
		{
			get	{			return designerID;		}
			set	{			designerID = value;		}
		}
		private String type;
		[Serialize()]public String Type
		{
			get	{			return type;		}
			set	{			type = value;		}
		}
		private String label;
		[Serialize()]public String Label
		{
			get	{			return label;		}
			set	{			label = value;		}
		}
		private String defaultValue;
		[Serialize()]public String DefaultValue
		{
			get	{			return defaultValue;		}
			set	{			defaultValue = value;		}
		}
	}
}
