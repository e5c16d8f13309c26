/*
 * Declares an empty code-behind class. Every member it has comes from VehicleTrackerPage, and none
 * of the imported namespaces are used here.
 */
using static Privitix.Localization.Language;
using WelmeRel.VehicleTracker.WebUI;
using Language_Module = Privitix.Localization.Language.Module;
using Privitix.Web.UI;
using WelmeRel.WebControls;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class ClickScriptForm : VehicleTrackerPage
	{

	}
}
