/*
 * Page whose Page_Load override is empty and skips base.Page_Load; Lang fetches the VehicleTracker
 * module from the current locale.
 */
using static Privitix.Localization.Language;
using System;

namespace WelmeRel.VehicleTracker.WebUI.controls
{
	public class info_control : VehicleTrackerPage
	{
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
