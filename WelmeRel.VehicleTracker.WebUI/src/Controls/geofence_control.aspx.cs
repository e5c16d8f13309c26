/*
 * Page holding a GeofenceManagerControl; its Page_Load override is empty and never calls
 * base.Page_Load, and Lang returns the VehicleTracker module from the current locale.
 */
using static Privitix.Localization.Language;
using System;

namespace WelmeRel.VehicleTracker.WebUI.Controls
{
	public class geofence_control : VehicleTrackerPage
	{
		protected WelmeRel.WebControls.GeofenceManagerControl GeofenceManagerControl;

		override protected void Page_Load(object sender, System.EventArgs e)
		{
		}
		
		public Module Lang
		{
			get
			{
				return WebContext.Locale.Lang[("VehicleTracker")];
			}
		}
	}
}
