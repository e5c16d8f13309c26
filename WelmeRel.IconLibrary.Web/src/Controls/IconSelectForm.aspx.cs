/*
 * A PageBase subclass whose only member returns a language module, looked up by key on every
 * access.
 */
using System.Web;
using Privitix.Web.UI;
using WelmeRel.IconLibrary;

namespace WelmeRel.IconLibrary.Controls {
	public class IconSelectForm : PageBase {
		
		public Privitix.Localization.Language.Module Lang {
			get {
				return WebContext.Locale.Lang["VehicleTracker"];
			}
		}
	}
}
