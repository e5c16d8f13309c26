/*
 * Holds a DeviceCommandControl field and exposes the "VehicleTracker" localization module through
 * Lang.
 */
using static Privitix.Localization.Language;
using System;
using Jayrock.Json;
using WelmeRel.VehicleTracker.WebUI;
using WelmeRel.VehicleTracker;
using System.Reflection;
using Language_Module = Privitix.Localization.Language.Module;
using Privitix.Directory;
using WelmeRel.Online;

namespace WelmeRel.VehicleTracker.WebUI.Controls
{
	public class device_command_control : VehicleTrackerPage
	{
		protected global::WelmeRel.WebControls.DeviceCommandControl DeviceCommandControl1;
		
		/// <summary>
		/// The body is empty and does not call base.Page_Load, so the base class's load logic does
		/// not run for this control.
		/// </summary>
		protected override void Page_Load(object sender, EventArgs e)
		{
		}

		public Language_Module Lang { get { return WebContext.Locale.Lang["VehicleTracker"]; } }
	}
}
