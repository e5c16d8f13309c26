using static Privitix.Localization.Language;
using Privitix.Web.UI;

namespace WelmeRel.IconLibrary.Controls {
	/// <summary>
	/// This form is for managing icon categories.
	/// </summary>
	public class IconCategoryForm : PageBase {
		
		//
		// Localization Strings
		//
		/// <summary>
		/// This module contains localized strings in the specific culturecode region language.
		/// </summary>
		public Module Lang
		{
			get
			{
				// Uses the same "VehicleTracker" module key as the other icon pages, so all of
				// them share one set of strings.
				return this.WebContext.Locale.Lang["VehicleTracker"];
			}
		}

		
	}// IconCategoryForm
}
