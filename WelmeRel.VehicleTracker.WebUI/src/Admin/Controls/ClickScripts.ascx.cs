/*
 * Declares an empty code-behind class that takes all its behavior from VehicleTrackerPage.
 */
using static Privitix.Localization.Language;
using WelmeRel.VehicleTracker.WebUI;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class ClickScripts : VehicleTrackerPage
	{
	}
}
