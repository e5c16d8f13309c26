/*
 * Code-behind of the server portal's start page. On load it clears the error label and, when the
 * GenericComponents language module can be read, sets the page title and passes that module to the
 * login control. The locale behind the module is created once per page instance and reused.
 */
namespace WelmeRel.ServerPortal.WebUI
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.Odbc;

	using Privitix.DAO;
	using Privitix.Directory;
	using Privitix.Localization;

	using WelmeRel.WebControls;
	using LanguageClass = Privitix.Localization.Language;
    using NLog;
  
    public partial class Index : System.Web.UI.Page
	{
		#region Events

		protected void Page_Load(object sender, System.EventArgs e)
		{			
			try
			{
				LabelErrorMessage.Text = string.Empty;
				// A null Lang leaves the title and the login control's language as they are.
				if (this.Lang != null)
				{
					Page.Title = Lang.Server["GC_PAGE_TITLE_INDEX"];
					LoginControl.Lang = this.Lang;
				}
			}
			catch(ConnectionException)
			{
				// The four data-access failures share this redirect to the SiteAdmin start page.
				// Only other exceptions reach the error label.
				Response.Redirect("~/SiteAdmin/Index.aspx");
			}
			catch(DatabaseException)
			{
				Response.Redirect("~/SiteAdmin/Index.aspx");
			}
			catch(DataException)
			{
				Response.Redirect("~/SiteAdmin/Index.aspx");
			}
			catch(OdbcException)
			{
				Response.Redirect("~/SiteAdmin/Index.aspx");
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);                
				this.LabelErrorMessage.Text = string.Format("Error loading page: {0}", ex.Message);
			}
		}
		#endregion

		public LanguageClass.Module Lang
		{
			get
			{
				LanguageClass.Module lang = null;

				try
				{
					// Locale is built on first read and then cached, so the repeated Lang reads in
					// Page_Load build it only once.
					lang = this.Locale.Lang["GenericComponents"];
				}
				catch(DatabaseException)
				{
					// This path has no '~', so it resolves relative to the current page.
					// ConnectionException is not caught here and goes to the caller.
					Response.Redirect("SiteAdmin/Index.aspx");
				}
				catch(DataException)
				{
					Response.Redirect("SiteAdmin/Index.aspx");
				}
				catch(OdbcException)
				{
					Response.Redirect("SiteAdmin/Index.aspx");
				}

				return lang;
			}
		}

		private Privitix.Localization.Locale Locale
		{
			get
			{
				if (this.m_locale == null)
				{
					m_locale = LocaleFactory.CreateLocale(Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath);
				}
				return m_locale;
			}
		}

		/// <summary>
		/// Stays null until Locale is first read.
		/// </summary>
		private Privitix.Localization.Locale m_locale = null;

        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger(); 

	}
}
