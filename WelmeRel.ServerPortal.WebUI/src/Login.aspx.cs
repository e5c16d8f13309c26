/*
 * Gives the login control its language module on every load. Lang builds a new locale on each
 * access and returns its SiteAdmin module; if loading fails, it writes a plain message into the
 * response and returns null.
 */
namespace WelmeRel.ServerPortal.WebUI
{
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

    using Privitix.Localization;

    public partial class Login : System.Web.UI.Page
	{
		#region Events

		protected void Page_Load(object sender, System.EventArgs e)
		{			
			this.LoginControl.Lang = this.Lang;
		}
		#endregion

		public Privitix.Localization.Language.Module Lang
		{
			get
			{
				Locale locale;
				Privitix.Localization.Language.Module lang = null;

				try
				{
					locale = LocaleFactory.CreateLocale(Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
                    lang = locale.Lang["SiteAdmin"];

				}
				catch(Exception ex)
				{
					Response.Write("Language could not be loaded");
				}

				return lang;
			}
		}
	}
}
