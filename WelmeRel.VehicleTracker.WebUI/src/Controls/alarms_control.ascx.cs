/*
 * Control with an empty load handler and a Lang property that returns the current locale's
 * VehicleTracker language module.
 */
namespace WelmeRel.VehicleTracker.WebUI.controls
{
using static Privitix.Localization.Language;
	using System;
	using System.Web.UI.WebControls;
	public class alarms_control : VehicleTrackerPage
	{
	
		protected override void Page_Load(object sender, EventArgs e)
		{
			
		}
		
		public Module Lang
		{
			get
			{
				return WebContext.Locale.Lang["VehicleTracker"];
			}
		}
		
	}
}
