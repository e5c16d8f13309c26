/*
 * Hooks into the custom field template writer so template import and export can relate location
 * categories to custom field templates. One delegate finds the category that uses a template ID
 * and returns that category's GUID from the export context. The other links a category to a
 * template and application and saves it.
 */
using System;

namespace WelmeRel.PointsOfInterest
{
	using Privitix.Reflection;
	using Privitix.Templating;
	using Privitix.DAO;

	using WelmeRel.CustomFields;

	/// <summary>
	/// Extends CustomFieldTemplateItemWriter with POI-related Templating import/export actions
	/// </summary>
	[Loadable( Description = "Extends CustomFieldTemplateItemWriter with POI-related Templating import/export actions.", Installable = false)]
	public class POICustomFieldTemplatingExtender : Extender
	{
		protected override string ExtendedType { get { return typeof( CustomFieldTemplateItemWriter).FullName; } }

		protected override void DoExtend( IExtensible extensible)
		{
			(extensible as CustomFieldTemplateItemWriter).FindRelatedLocationCategoryGuid = _findLocationCategoryGuidByTemplateID;
			(extensible as CustomFieldTemplateItemWriter).LinkLocationCategoryToCustomFieldTemplate = _linkWithCustomFieldTemplateID;
		}

		/// <summary>
		/// Scans every category and the first whose CustomFieldTemplateID matches wins. With no
		/// match it returns Guid.Empty.
		/// </summary>
		private static Guid _findLocationCategoryGuidByTemplateID( int iTemplateID, TemplateExportContext context)
		{
			LocationCategoryReader categoryReader = new LocationCategoryReader();
			foreach( LocationCategoryBag category in categoryReader.GetCategories())
				if( category.CustomFieldTemplateID == iTemplateID)
					return context.GetGuid( category.ID, typeof( LocationCategoryWriter).FullName, true, true);

			return Guid.Empty;
		}

		/// <summary>
		/// The item must be a LocationCategoryWriter; both IDs are set before Update so they are
		/// saved together.
		/// </summary>
		private void _linkWithCustomFieldTemplateID( BOItem locationCategory, int iTemplateID, int iApplicationID)
		{
			(locationCategory as LocationCategoryWriter).ApplicationID = iApplicationID;
			(locationCategory as LocationCategoryWriter).CustomFieldTemplateID = iTemplateID;
			locationCategory.Update();
		}
	}
}
