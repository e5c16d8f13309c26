using static Privitix.Localization.Language;
using Privitix.Web.UI;

namespace WelmeRel.IconLibrary.Controls {
	/// <summary>
	/// This form is for editing icons.
	/// </summary>
	public class IconEditForm : PageBase {
		
		#region Localization
				
		/// <summary>
		/// This module contains localized strings in the specific culturecode region language.
		/// </summary>
		public Module Lang
		{
			get
			{
				// Uses the same module key as the other icon pages; changing it here alone would
				// split their strings.
				return this.WebContext.Locale.Lang["VehicleTracker"];
			}
		}
		#endregion
		
	}// IconEditForm
}
