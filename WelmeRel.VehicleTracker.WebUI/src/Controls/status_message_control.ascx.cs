/*
 * Exposes the "VehicleTracker" localization module through Lang.
 */
using WelmeRel.VehicleTracker.WebUI;
using Language_Module = Privitix.Localization.Language.Module;

namespace WelmeRel.VehicleTracker.WebUI.controls
{
	public class status_message_control : VehicleTrackerPage
	{
		/// <summary>
		/// The body is empty and does not call base.Page_Load, so the base load logic is skipped.
		/// </summary>
		protected override void Page_Load(object sender, System.EventArgs e)
		{
		}
		public Language_Module Lang { get { return WebContext.Locale.Lang["VehicleTracker"]; } }
	}
    
}
