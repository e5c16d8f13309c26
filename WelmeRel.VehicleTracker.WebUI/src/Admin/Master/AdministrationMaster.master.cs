/*
 * Master page for the administration pages. On a first load it logs the user out unless the
 * session holds the _WebLogin privilege. It supplies shared state to content pages: a lazily
 * loaded VehicleTracker language module, cached site settings and an admin-privilege test. LogOut
 * clears the session cookie and redirects to the content page's LogoutURL, so the content page
 * must be a VehicleTrackerPage.
 */
using static Privitix.Localization.Language;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Directory.Security;
using Privitix.Web;
using Privitix.Web.UI;
using WelmeRel.VehicleTracker.WebUI;
using Privitix.Directory;
using Privitix.DAO;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Master
{
    public class AdministrationMaster : MasterPageBase
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected ContentPlaceHolder ContentPlaceHolderMain;
        protected Label LabelVersion;
        protected Label LabelMainErrorMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
			try
			{
				LabelMainErrorMessage.Text = String.Empty;

				// Only non-postback requests are checked; a null session counts as lacking the
				// privilege.
				if (!IsPostBack && m_isFromLogin == false)
				{
					if (this.PrivitixSession == null || !this.PrivitixSession.CheckApplicationPrivilege("_WebLogin"))
						LogOut();
				}
			}
			catch (Exception exception)
			{
				m_nlog.ErrorException("Error in page load", exception);
				m_nlog.Error("Message", exception.Message);
				// Redirect with false does not end the response, so the request carries on after
				// the error is logged.
				this.Response.Redirect(this.VehicleTrackerPage.LogoutURL, false);
			}
        }

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Logs the user out and then returns true to report the session exception as handled.
		/// LogOut redirects with endResponse true, which normally aborts the request before this
		/// return.
		/// </summary>
		public override bool OnSessionException(Exception ex)
		{
			base.OnSessionException(ex);

			m_nlog.Warn("SessionException logging out");

			LogOut();
			
			return true;
		}

		private bool m_isFromLogin = false;
		private SiteSettings m_siteSettings = null;

		/// <summary>
		/// Casting the content page throws InvalidCastException if the page is not a
		/// VehicleTrackerPage.
		/// </summary>
		protected VehicleTrackerPage VehicleTrackerPage
		{
			get
			{
				return (VehicleTrackerPage)this.Page;
			}
		}

		private Module m_lang = null;
		/// <summary>
		/// Get the language used for all the
		/// </summary>
		public Module Lang
		{
			// Loaded once per instance. If the lookup fails, the error is shown in
			// LabelMainErrorMessage and the user is logged out, leaving m_lang null.
			get
			{
				try
				{
					if (m_lang == null)
						m_lang = WebContext.Locale.Lang["VehicleTracker"];
				}
				catch (Exception exception)
				{
					m_nlog.ErrorException(exception.GetType().FullName, exception);
					m_nlog.Error("Error loading VehicleTracker language. Exception = {0}", exception.Message);
					LabelMainErrorMessage.Text = "Error loading language. Details: " + exception.Message;
					LogOut();
				}

				return m_lang;
			}
		}

		protected Session m_session = null;
		public Session PrivitixSession
		{
			get
			{
				return WebContext.Session;
			}
		}

		/// <summary>
		/// True when the session holds any one of the six listed privileges; for example, _EditTags
		/// alone is enough.
		/// </summary>
		public bool HasAdminPrivileges(User user)
		{
			// Only if any of these rights is checked the page should be available
			return (this.WebContext.Session.CheckApplicationPrivilege("_EditEventRule") ||
				this.WebContext.Session.CheckApplicationPrivilege("_EditDeviceMapper") ||
				this.WebContext.Session.CheckApplicationPrivilege("_EditViews") ||
				this.WebContext.Session.CheckApplicationPrivilege("_EditUsers") ||
				this.WebContext.Session.CheckApplicationPrivilege("_EditTags")
				) || this.WebContext.Session.CheckApplicationPrivilege("_EditApplicationPrivileges");
		}

		public SiteSettings SiteSettings
		{
			get
			{
				// Fetched once per master instance and reused for later accesses.
				if (m_siteSettings == null)
					m_siteSettings = Privitix.Directory.SettingsManager.GetSiteSettings();
				return m_siteSettings;
			}
		}
		
		/// <summary>
		/// Clear session and redirect user back to login page
		/// </summary>
		public void LogOut()
		{
			String logoutURL = VehicleTrackerPage.LogoutURL;
			Privitix.Web.SessionCookie sessionCookie = SessionCookie.Get(this.Context);
			sessionCookie.Clear();
			
			// endResponse true stops the request after the redirect, so code after a LogOut call
			// normally does not run.
			Response.Redirect(logoutURL, true);
		}
    }
}
