/*
 * Control whose only addition is Lang, the VehicleTracker language module looked up from the
 * current locale.
 */
namespace WelmeRel.VehicleTracker.WebUI.Controls
{
using static Privitix.Localization.Language;
	using System.Web.UI.WebControls;
	
	public class vehicle_table_control : VehicleTrackerPage
	{
		
		public Module Lang
		{
			get
			{
				return WebContext.Locale.Lang["VehicleTracker"];
			}
		}
		
	}
}
