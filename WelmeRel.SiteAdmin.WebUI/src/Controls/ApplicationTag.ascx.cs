/*
 * Empty validatable user control with no members of its own.
 */
using WelmeRel.SiteAdmin.WebUI.Controls;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
	public class ApplicationTag : Privitix.Web.UI.UserControlBase, Privitix.Validation.IValidatable
	{
	}
}
