/*
 * Empty code-behind for the event rules control; all behaviour comes from VehicleTrackerPage and
 * the markup.
 */
using static Privitix.Localization.Language;
using WelmeRel.VehicleTracker.WebUI;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class EventRules : VehicleTrackerPage
	{
	}
}
