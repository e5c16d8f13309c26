using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privitix.Directory;
using Privitix.Web.Application;
using Privitix.Web.UI;
using Privitix.Web.Map.Google;
using Privitix.Web.Script.Plugin;
using Privitix.Geo.Geocoding;
using NLog;

namespace WelmeRel.VehicleTracker.WebUI
{
	/// <summary>
	/// This class implements the vehicle tracker master page.
	/// See ASP.NET documentation for more info about master pages.
	/// </summary>
	public class VehicleTrackerMaster : MasterPageBase
	{
		#region Controls

		protected HtmlHead Head1;
		protected HtmlForm form1;
		protected ContentPlaceHolder ContentPlaceHolderMenu;
		protected PlaceHolder PlaceHolderMenu;
		protected LinkButton LinkButtonFleetView;
		protected PlaceHolder PlaceHolderLegacyReports;
		protected PlaceHolder PlaceHolderAdminMenu;
		protected HtmlGenericControl MenueManageUsers;
		protected HtmlGenericControl MenueManageDeviceMappers;
		protected HtmlGenericControl MenueManageEventRules;
		protected HtmlGenericControl MenueManageTags;
		protected HtmlGenericControl MenueManagerViews;
		protected HtmlGenericControl MenueManagePrivileges;
		protected PlaceHolder PlaceHolderWorkspace;
		protected LinkButton LinkButtonLogout;
		protected ContentPlaceHolder ContentPlaceHolderMain;
		protected Label LabelVersion;
		protected Label LabelMainErrorMessage;
		#endregion

		#region Private variables

		private bool m_isFromLogin = false;
		private SiteSettings m_siteSettings = null;
		private Privitix.Localization.Language.Module m_lang = null;
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		protected Privitix.Directory.Session m_session = null;
		protected VehicleTrackerApplication m_vehicleTracker = null;
		#endregion

		/// <summary>
		/// Initializes the master page. Do all main initialization in this function.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				LabelMainErrorMessage.Text = string.Empty;

				//If this is the first time the page is shown
				if(IsPostBack == false && m_isFromLogin == false)
				{
					// A missing session or one without _WebLogin ends in LogOut, which ends the
					// request, so the menu is never set up for such users.
					if(PrivitixSession == null || PrivitixSession.CheckApplicationPrivilege("_WebLogin") == false)
					{
						LogOut();
					}
					else
					{
						//Initialize the menu in the upper right corner with the user's privileges
						SetupMenu();
					}
				}
				
				// Runs on every request, postbacks included, unlike the login check above.
				PluginManager pm = new PluginManager();
				pm.IncludeScriptPlugin(this.VehicleApplication.ID, HttpContext.Current, base.WebContext.Session);
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException("Error in page load", ex);
				m_nlog.Error("Message", ex.Message);
				// Passing false avoids the thread abort that Response.Redirect(url, true) raises,
				// which this catch block would otherwise have to handle.
				Response.Redirect(VehicleTrackerPage.LogoutURL, false);
			}
		}

		/// <summary>
		/// Called when a session error occurs. Logs out the user.
		/// </summary>
		public override bool OnSessionException(Exception ex)
		{
			// The base handler runs first; returning true reports the exception as handled after
			// the user has been logged out.
			base.OnSessionException(ex);
			m_nlog.Warn("SessionException logging out");
			LogOut();
			return true;
		}

		/// <summary>
		/// GMaps requires a Google Maps key in order to display the maps. This method reads and returns the Google Maps Key.
		/// </summary>
		private string GetGMapKey()
		{
			// A missing or non-string setting yields null here, which becomes an empty key rather
			// than an exception.
			string gmapkey = SiteSettings.GetValue(Privitix.Web.Application.SettingsKeys.GOOGLE_MAP_KEY) as string;
			return gmapkey ?? string.Empty;
		}

		private string GetGMapLanguageKey()
		{
			//Check if the user has settings for language
			UserSettings us = new Privitix.Directory.UserSettings();
			us.LoadByKey("welmerelserver", base.WebContext.Session.UserID, "MapLanguage");

			//Get highest user settings
			string language = us.GetValue("MapLanguage") as string;

			string prevLanguage = language;

			//If no language key is set for the user
			if (language == null)
			{
				//Use the language from GMap key
				string gmapkey = GetGMapKey();
				// The stored key may carry query parameters; an "hl" value among them serves as
				// the fallback map language when the user has none set.
				NameValueCollection queryParams = System.Web.HttpUtility.ParseQueryString(gmapkey);
				string langFromGMap = queryParams["hl"];

				if (langFromGMap != null)
				{
					language = langFromGMap;
				}
			}

			//If no language will be used yet
			if (language == null)
			{
				//Get the language key from geocoding
				string langFromGeocoding = GeocoderFactory.Factory.GetSiteGeocoderLanguageKey();
				if (langFromGeocoding != null)
				{
					language = langFromGeocoding;
				}
			}

			//If the language was not set on user, but a valid language key will be used, save it to the site settings
			if (language != null && language != prevLanguage)
			{
				SiteSettings.SetValue(Privitix.Localization.SettingsKeys.MAP_LANGUAGE, language);
				SiteSettings.Update();
			}

			//If not set
			return language ?? string.Empty;
		}

		public void AddGmapScript()
		{
			//Check privilege to use maps native
			if (!base.WebContext.Session.CheckApplicationPrivilege("_UseMapNative"))
				return;

			//Check if we already have the script
			if (this.Page.ClientScript.IsClientScriptIncludeRegistered("gmap"))
				return;

			string oldGmapKey = this.GetGMapKey();
			string languageKey = this.GetGMapLanguageKey();

			//Clean and save the new key
			string newGMapKey = GMapKey.CleanOldGMapKey(oldGmapKey);
			if (newGMapKey != oldGmapKey)
			{
				SiteSettings.SetValue(Privitix.Web.Application.SettingsKeys.GOOGLE_MAP_KEY, newGMapKey);
				SiteSettings.Update();
			}

			//Ready to include the code
			bool useHttps = false;
			string domain = "com";
			string v = "2.s";
			bool useSensor = false;
			string charsetAndEncoding = "utf-8";

			string gmapURL = string.Format(
				"http{0}://maps.google.{1}/maps?file=api&v={2}&{3}&hl={4}&sensor={5}&oe={6}",
				useHttps ? "s" : string.Empty,
				domain,
				v,
				GMapKey.IsPremierGMapKey(newGMapKey) ? "client=" + newGMapKey : "key=" + newGMapKey,
				languageKey,
				useSensor ? "true" : "false",
				charsetAndEncoding);

			this.Page.ClientScript.RegisterClientScriptInclude("gmap", gmapURL);
		}

		#region Properties
		/// <summary>
		/// Returns the master page's content page as a vehicle tracker page.
		/// </summary>
		protected VehicleTrackerPage VehicleTrackerPage
		{
			// Throws InvalidCastException if the content page is not a VehicleTrackerPage, so
			// LogOut and the redirects need such a page.
			get { return (VehicleTrackerPage) this.Page; }
		}

		/// <summary>
		/// Returns an application instance.
		/// </summary>
		public VehicleTrackerApplication VehicleApplication
		{
			get { return WebContext.Application as VehicleTrackerApplication; }
		}

		public Privitix.Localization.Language.Module Lang
		{
			get
			{
				try
				{
					// The language module is looked up once per page instance and then cached;
					// after a failure it stays null and the lookup is tried again on the next
					// access.
					if (m_lang == null)
					{
						m_lang = this.WebContext.Locale.Lang["VehicleTracker"];
					}
				}
				catch (Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().FullName, ex);
					m_nlog.Error("Error loading VehicleTracker language. Exception = {0}", ex.Message);
					LabelMainErrorMessage.Text = "Error loading language. Details: " + ex.Message;
					// LogOut ends the request, so the return below is reached only when loading
					// succeeded.
					LogOut(); // Relogg       
				}
				return m_lang;
			}
		}

		public Privitix.Directory.Session PrivitixSession
		{
			get { return WebContext.Session; }
		}

		/// <summary>
		/// Returns a value indicating whether the given user has write-access privileges in the VT application.
		/// </summary>
		public bool HasAdminPrivileges(User user)
		{
			// True if the user holds any one of the five edit privileges, or holds
			// _EditApplicationPrivileges on its own. The user argument is not read; the current
			// session is checked.
			return (!(
				    !WebContext.Session.CheckApplicationPrivilege("_EditEventRule") &&
				    !WebContext.Session.CheckApplicationPrivilege("_EditDeviceMapper") &&
				    !WebContext.Session.CheckApplicationPrivilege("_EditViews") &&
				    !WebContext.Session.CheckApplicationPrivilege("_EditUsers") &&
				    !WebContext.Session.CheckApplicationPrivilege("_EditTags")
			    )
			        ||
			        // Always need editing permission to set privileges and to edit users etc
			        WebContext.Session.CheckApplicationPrivilege("_EditApplicationPrivileges")
				);
		}

		public SiteSettings SiteSettings
		{
			get
			{
				// Loaded once per page instance, so SetValue and Update calls during one request
				// act on the same object.
				if (m_siteSettings == null)
				{
					m_siteSettings = SettingsManager.GetSiteSettings();
				}
				return m_siteSettings;
			}
		}

		public virtual bool EnableWorkspace
		{
			set
			{
				PlaceHolderWorkspace.Visible = value;
			}
		}
		#endregion

		/// <summary>
		/// Sets up the menue in the head of the page based on the current user's privileges.
		/// </summary>
		public void SetupMenu()
		{
			// Admin tab
			if (HasAdminPrivileges(PrivitixSession.User))
			{
				PlaceHolderAdminMenu.Visible = true;

				// Each admin entry needs its own privilege; the admin tab above shows if any one
				// of them is held.
				MenueManageUsers.Visible = WebContext.Session.CheckApplicationPrivilege("_EditUsers");
				MenueManageDeviceMappers.Visible = WebContext.Session.CheckApplicationPrivilege("_EditDeviceMapper");
				MenueManageEventRules.Visible = WebContext.Session.CheckApplicationPrivilege("_EditEventRule");
				MenueManageTags.Visible = WebContext.Session.CheckApplicationPrivilege("_EditTags");
				MenueManagerViews.Visible = WebContext.Session.CheckApplicationPrivilege("_EditViews");
				MenueManagePrivileges.Visible = WebContext.Session.CheckApplicationPrivilege("_EditApplicationPrivileges");
			}
			else
			{
				PlaceHolderAdminMenu.Visible = false;
			}
			// Found by ID under PlaceHolderMenu; the visibility is set only when the control
			// exists there.
			PlaceHolder l_phLegacyReport = PlaceHolderMenu.FindControl("PlaceHolderLegacyReports") as PlaceHolder;
			if(l_phLegacyReport != null)
			{
				l_phLegacyReport.Visible = PrivitixSession.CheckApplicationPrivilege("_UseReports");
			}

			// The content page adds its own menu items; pages of another type are skipped here
			// instead of failing the cast.
			if(this.Page is VehicleTrackerPage)
			{
				((VehicleTrackerPage)this.Page).SetupMenue();
			}

			PlaceHolderMenu.Visible = true;
		}

		/// <summary>
		/// Called when the user wants to show the admin section of the VT web site.
		/// </summary>
		protected void LinkButtonAdmin_Click(object sender, EventArgs e)
		{
			Response.Redirect(VehicleTrackerPage.AdminURL, false);
		}

		/// <summary>
		/// Called when the user wants to show the fleet view part of the VT web site.
		/// </summary>
		protected void LinkButtonFleetView_Click(object sender, EventArgs e)
		{
			Response.Redirect(VehicleTrackerPage.HomeURL, false);
		}

		/// <summary>
		/// Called when the user wants to log off the server
		/// </summary>
		protected void LinkButtonLogout_Click(object sender, EventArgs e)
		{
			LogOut();
		}

		/// <summary>
		/// Displays the login page and clears the session
		/// </summary>
		public void LogOut()
		{
			string logOutURL = VehicleTrackerPage.LogoutURL;

			Privitix.Web.SessionCookie.Get(this.Context).Clear();
			// endResponse true aborts the rest of the request, so nothing after a LogOut call
			// runs; the session cookie must be cleared before this line for the same reason.
			Response.Redirect(logOutURL, true);
		}
	}
}
