/*
 * Declares an empty code-behind class that takes all its behavior from PageBase.
 */
using Privitix.Web.UI;
namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class ScriptEditorHelpPanel : PageBase
	{
	}
}
