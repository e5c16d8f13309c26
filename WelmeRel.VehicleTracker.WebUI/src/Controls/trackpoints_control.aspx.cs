/*
 * Page-control code-behind that skips the base page-load work and gives its markup localized texts
 * from the current locale's "VehicleTracker" module.
 */
using static Privitix.Localization.Language;
using System;

namespace WelmeRel.VehicleTracker.WebUI.Controls
{
	public class trackpoints_control : VehicleTrackerPage
	{
		/// <summary>
		/// Empty override that skips base.Page_Load.
		/// </summary>
		override protected void Page_Load(object sender, System.EventArgs e)
		{
		}
		
		public Module Lang
		{
			get
			{
				// The module is looked up again on every access and is not cached.
				return WebContext.Locale.Lang[("VehicleTracker")];
			}
		}
	}
}
