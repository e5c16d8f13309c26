/*
 * Derives from PageBase and adds only a Lang property, which returns the "Administration"
 * localization module of the current web context.
 */
using Privitix.Web.UI;
using Language_Module = Privitix.Localization.Language.Module;
namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
	public class DeviceMapperForm : PageBase
	{
		public Language_Module Lang { get { return WebContext.Locale.Lang["Administration"]; } }
	
	}
}
