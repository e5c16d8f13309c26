using static Privitix.Localization.Language;
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.Web.Script.Plugin;
using WelmeRel.VehicleTracker.WebUI;
using WelmeRel.WebControls;
using Privitix.Web.UI;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Privitix.Serialization;
using System.Collections.Specialized;
using System.IO;
using Privitix.Web;
using Privitix.Web.Application;
using Privitix.Web.Map.Google;
using Privitix.Geo.Geocoding;

namespace WelmeRel.VehicleTracker.WebUI
{
	/// <summary>
	/// Main tracking page: it emits client settings and map scripts, checks _WebLogin, and sends
	/// the user to the logout URL on any load failure.
	/// </summary>
	public class VehicleTracker : VehicleTrackerPage
	{
		private const string m_strCommonScriptBaseDir = "../CommonScripts";
		private const string m_strCallaVexScriptBaseDir = "../CallaVexScripts";
		private const string m_strServiceDir = "../Services";

		protected HtmlHead Head1;
		protected PlaceHolder PlaceHolderMenu;
		protected PlaceHolder PlaceHolderBrandingLogo;
		protected PlaceHolder PlaceHolderLegacyReports;
		protected PlaceHolder PlaceHolderVtLogo;
		protected PlaceHolder PlaceHolderBrandingSideLogo;
		protected Label LabelLogedinUser;
		protected Label LabelLogedinApp;
		protected HtmlForm form1;

		protected override void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// The context and settings script blocks are registered before the map script and
				// before the base class adds its cookie check.
				AddClientContextScript();
				AddClientSideSettings();
				// A failure while adding the map script is only logged, so the page still loads
				// without a map.
				try{				
					bool useGoogleMaps = WebContext.Session.CheckApplicationPrivilege("_UseMapNative");
					//════════════════════════════════════════════════════════════════════════
					//Add the Google map API to this page if have the access.
                    if ( useGoogleMaps){
    					AddGmapScript();
					}
				}catch(Exception ex){
                    m_nlog.ErrorException("Error VT PageLoad adding Google maps script", ex);
                }
				
				if (!Page.IsPostBack)
				{
					LabelLogedinUser.Text = WebContext.Session.User.Username;
					LabelLogedinApp.Text = WebContext.Application.Name;
				}

				// The base load registers the client check that redirects when the session cookie
				// is missing.
				base.Page_Load(sender, e);

				if (!Page.IsPostBack)
				{
					if (this.WebContext.Session == null || !this.WebContext.Session.CheckApplicationPrivilege("_WebLogin"))
						LogOut();
					else
						SetupMenu();
				}

                var plugins = new Privitix.Web.Script.Plugin.PluginManager();
                plugins.IncludeScriptPlugin(this.WebContext.Application.ID, System.Web.HttpContext.Current, WebContext.Session);

				SetBranding();
			}
			catch (Privitix.Directory.SessionDoesNotExistException)
			{
				LogOut();
			}
			catch (Privitix.Directory.SessionExpiredException)
			{
				LogOut();
			}
			catch (Exception err)
			{
				m_nlog.ErrorException("Exception in PageLoad VehicleTracker.aspx", err);
				LogOut();
			}
		}


        /// <summary>
        /// A missing key setting becomes an empty string, so callers never receive null.
        /// </summary>
        string GetGMapKey()
        {
            string key = SiteSettings.GetValue(Privitix.Web.Application.SettingsKeys.GOOGLE_MAP_KEY) as string;
            key = key == null ? String.Empty : key;
            return key;
        }
		
		/// <summary>
		/// The map language is resolved in this order: the user's MapLanguage setting, then the hl
		/// parameter inside the stored map key, then the site geocoder language. The result is
		/// empty if all three are missing.
		/// </summary>
		string GetGMapLanguageKey()
		{
            int sessionId = WebContext.Session.UserID;
            Privitix.Directory.UserSettings userSettings = new Privitix.Directory.UserSettings();
            userSettings.LoadByKey("welmerelserver", sessionId, "MapLanguage");
            
            // Then lookup user specific setting
            string languageKey = userSettings.GetValue("MapLanguage") as string;
            String languageKeyBeforeLookup = languageKey;

            // Then use language key in Google maps key
            if (languageKey == null)
            {
                string key = GetGMapKey();

                // The stored key may hold query-style parameters; for example "key=abc&hl=sv"
                // yields the language "sv".
                NameValueCollection googleMapsKeyParams = System.Web.HttpUtility.ParseQueryString(key);

                string googleMapUrlEncodedLangKey = googleMapsKeyParams["hl"];
                if (googleMapUrlEncodedLangKey != null)
                {
                    languageKey = googleMapUrlEncodedLangKey;
                }
            }

            // Then lookup site specific setting
            if (languageKey == null)
            {
	            String languageKeyInDeviceMapperConfig = GeocoderFactory.Factory.GetSiteGeocoderLanguageKey();
                if ( languageKeyInDeviceMapperConfig != null){
	                languageKey = languageKeyInDeviceMapperConfig;
	            }
            }

            // A language found by a fallback is written to the site settings; a value that came
            // from the user setting is not written back.
            if (languageKey != null && languageKey != languageKeyBeforeLookup)
            {
                SiteSettings.SetValue(Privitix.Localization.SettingsKeys.MAP_LANGUAGE, languageKey);
                SiteSettings.Update();
            }

            return languageKey == null ? String.Empty : languageKey;
		}

        public void AddGmapScript()
        {
            // The same privilege is checked again so that a direct call cannot add the script to a
            // page the user may not see.
            if (WebContext.Session.CheckApplicationPrivilege("_UseMapNative"))
            {
                // Registering under the fixed key "gmap" keeps the API from being included twice
                // on one page.
                if (!Page.ClientScript.IsStartupScriptRegistered("gmap"))
                {
                    string key = GetGMapKey();
                    string googleLanguageKey = GetGMapLanguageKey();
                    String cleanedKey = GMapKey.CleanOldGMapKey(key);

                    // An old-style key is cleaned and the cleaned value is saved, so later
                    // requests already read the cleaned form.
                    if (cleanedKey != key)
                    {
                        SiteSettings.SetValue(Privitix.Web.Application.SettingsKeys.GOOGLE_MAP_KEY, cleanedKey);
                        SiteSettings.Update();
                    }

                    string v = "2.s";
                    bool withSensor = false;
                    string oe = "utf-8";
                    string defaultGMapDomain = "http://maps.google.com";
                    string gMapsDomain = (string)SiteSettings.GetValue("GoogleMapsDomain", null, typeof(string), defaultGMapDomain);
                    // A premier key is sent as client=, any other key as key=. The domain defaults
                    // to the value above unless the GoogleMapsDomain setting overrides it.
                    String gmapScriptSrc = String.Format("{0}/maps?file=api&v={1}&{2}&hl={3}&sensor={4}&oe={5}", gMapsDomain, v, GMapKey.IsPremierGMapKey(cleanedKey)?"client="+cleanedKey:"key="+cleanedKey, googleLanguageKey, withSensor ? "true" : "false", oe);


                    // Download the GMAp API using a script block but
                    // Then use the namespace welmerel.gmapkit to initialize the api and its dependencies (fix to a known dependency bug in the api) and prevents "PAK! PAK! PAK!" when
                    // using the API when it has not finished loading.
                    // Use namespaces to prevent other scripts than VT (admin) to use the Google Maps API (http://closure-library.googlecode.com/svn/docs/closure_goog_namespaces.js.html)
                    Page.ClientScript.RegisterStartupScript(GetType(), "gmap",
                        String.Format("<script src=\"{0}\" type=\"text/javascript\"></script>{1}",
                            gmapScriptSrc, @"
<script type=""text/javascript"">
	goog.require('GMapKit');
</script>
"));
                }
            }
        }
		
		//════════════════════════════════════════════════════════════════════════
		//Menu things..
		
		protected VehicleTrackerPage VehicleTrackerPage
		{
			get
			{
				return (VehicleTrackerPage)Page;
			}
		}

		private Module m_lang = null;
		/// <summary>
		/// Get the language used for all the
		/// </summary>
		public Module Lang
		{
			get
			{
				try
				{
					// The module is loaded once and cached; on failure the user is logged out, and
					// the getter may return null.
					if (m_lang == null)
						m_lang = WebContext.Locale.Lang["VehicleTracker"];
				}
				catch (Exception exception)
				{
					m_nlog.ErrorException(exception.GetType().FullName, exception);
					m_nlog.Error("Error loading VehicleTracker language. Exception = {0}", exception.Message);
					LogOut();
				}

				return m_lang;
			}
		}

		private SiteSettings m_siteSettings = null;

		public SiteSettings SiteSettings
		{
			get
			{
				if (m_siteSettings == null)
					m_siteSettings = Privitix.Directory.SettingsManager.GetSiteSettings();
				return m_siteSettings;
			}
		}
		
		/// <summary>
		/// PlaceHolderLegacyReports is looked up inside the menu; when it is not found, only the
		/// menu's visibility is set.
		/// </summary>
		public void SetupMenu()
		{
			PlaceHolder legacyReports = PlaceHolderMenu.FindControl("PlaceHolderLegacyReports") as PlaceHolder;
			if(legacyReports != null)
			{
				// code behind of master page is executed first, that's why I use the session instead of the visibility state of the PlaceHolderLegacy
				legacyReports.Visible = WebContext.Session.CheckApplicationPrivilege("_UseReports");
			}
			
			PlaceHolderMenu.Visible = true;
		}
		
		/// <summary>
		/// Clear session and redirect user back to login page
		/// </summary>
		public void LogOut()
		{
			String logoutURL = VehicleTrackerPage.LogoutURL;
			Privitix.Web.SessionCookie sessionCookie = SessionCookie.Get(this.Context);
			sessionCookie.Clear();
			
			// Redirect with endResponse true ends the request, so nothing after a call to LogOut
			// runs.
			Response.Redirect(logoutURL, true);
		}
		
		// ═══════════════════════════════════════════════════════════════════════
		// Branding
		// 
		// DATABASE SETTINGS
		// BrandingEnabled (bool)
		// BrandingShowWelmeRelLogo (bool)
		// BrandingBackgroundColor (hex, not # prefixed)
		// BrandingLogoLocation (integer 0=top or 1=side)
		//
		// FILES
		// <VT Root folder>\Images\Branding\logo.png
		// <VT Root folder>\Images\Branding\sidelogo.png
		// ═══════════════════════════════════════════════════════════════════════
		
		public bool BrandingEnabled
		{
			get
			{
				object value = SiteSettings.GetValue("BrandingEnabled");
				// A missing setting means branding is off.
				return (value != null && Convert.ToBoolean(value));
			}
		}
		
		public bool BrandingShowWelmeRelLogo
		{
			get
			{
				object value = SiteSettings.GetValue("BrandingShowWelmeRelLogo");
				// A missing setting means the WelmeRel logo is shown.
				return (value == null || Convert.ToBoolean(value)); // Default is true
			}
		}
		
		public string BrandingBackgroundColor
		{
			get
			{
				object value = SiteSettings.GetValue("BrandingBackgroundColor");
				// A missing setting gives "ffffff".
				return (value == null) ? "ffffff" : Convert.ToString(value);
			}
		}
		
		public int BrandingLogoLocation
		{
			get
			{
				object value = SiteSettings.GetValue("BrandingLogoLocation");
				// A missing setting gives 0, the top location.
				return (value==null) ? 0 : Convert.ToInt32(value);
			}
		}
		
		public void SetBranding()
		{
			// Static WelmeRel logo always visible if branding off or branding on and showWelmeRelLogo on
			if (BrandingShowWelmeRelLogo && (!BrandingEnabled || (BrandingEnabled && BrandingLogoLocation == 0)))
				PlaceHolderVtLogo.Visible = true;
			
			// Logo from custom file, either top or side location
			if (BrandingEnabled && BrandingLogoLocation == 0 && File.Exists(Path.Combine(GetBrandingDirPath(), "logo.png")))
				PlaceHolderBrandingLogo.Visible = true;
			if (BrandingEnabled && BrandingLogoLocation == 1 && File.Exists(Path.Combine(GetBrandingDirPath(), "sidelogo.png")))
				PlaceHolderBrandingSideLogo.Visible = true;
		}
		
		protected string GetBrandingDirPath()
		{
			string uriDir = "VehicleTracker/Images/Branding";
			// For example, a root of C:\App gives C:\App\IIS\VehicleTracker\Images\Branding.
			return Privitix.Configuration.ServerConfiguration.InstallationRootAbsolutePath + "\\IIS\\" + (uriDir.Replace("/", "\\"));
		}

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	}

	/// <summary>
	/// <p>Base class for all VehiclaTracker pages. It provides some common methods and properties
	/// that can be used by all the VehicleTracker pages.</p>
	/// </summary>
	public abstract class VehicleTrackerPage : PageBase
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private bool m_bDefaultScriptCompression = true;
        private bool? m_bUseCompressedScripts = null;
		/// <summary>
		/// Only site settings whose keys appear in this list are sent to the browser.
		/// </summary>
		private static readonly String[] WHITE_LISTED_SITE_SETTINGS = new string[] {
			// Vehicle Tracker
			"EnableLiveAddressLookup",
			
			// Javascript
			"gmapkey",
			"EnableGoogleMapsDitu",
			"DisableResizableColumns",
			"AddDeviceMapperVisible"
		};

		const string m_strHomeURL = @"VehicleTracker.aspx?pageId=1";
		const string m_strAdminURL = @"Admin.aspx?pageId=2";
		const string m_strLogoutURL = @"Index.aspx";

		/// <summary>
		/// Provides a base form for VehicleTracker pages.
		/// </summary>
		protected virtual void Page_Load(object sender, EventArgs e)
		{
			AddSessionCheckClientScript();
		}

		public virtual void SetupMenue()
		{
		}

		/// <summary>
		/// Add an object with settings when the page is loaded
		/// </summary>
		protected virtual void AddClientSideSettings()
		{
            try
            {
				System.Text.StringBuilder json = new System.Text.StringBuilder();

				json.Append(@"var Privitix = Privitix || {};
Privitix.Settings = {");

				// Add site level settings
				using(TextWriter writer = new StringWriter(json))
				using(JsonWriter jsonWriter = new JsonTextWriter(writer))
				{
					json.Append("\n\t\"site\":");
					jsonWriter.WriteStartArray();
					
					// Note do not include the webcontext part since we have to skip that. It has its own client tag
					
					Settings siteSettings = SettingsManager.GetSiteSettings();

					// Only select a white listed few
					foreach (SettingsItem setting in siteSettings)
						if (Array.IndexOf(WHITE_LISTED_SITE_SETTINGS, setting.key) > -1)
							Json.Serialize(setting, jsonWriter);

					jsonWriter.WriteEndArray();
					// The commas between properties are added by hand; the last block adds none,
					// so the object literal stays valid.
					json.Append(",");
				}

				// Add application level settings
				using(TextWriter writer = new StringWriter(json))
				using(JsonWriter jsonWriter = new JsonTextWriter(writer))
				{
					json.Append("\n\t\"application\": ");
					Settings applicationSettings = SettingsManager.GetApplicationSettings(this.WebContext.Application.ID);

					applicationSettings.Export(null, jsonWriter);
					
					json.Append(",");
				}
				
				// Add user level settings
				using(TextWriter writer = new StringWriter(json))
				using(JsonWriter jsonWriter = new JsonTextWriter(writer))
				{
					json.Append("\n\t\"user\": ");
					Settings userSettings = SettingsManager.GetUserSettings(this.WebContext.Session.UserID);

					userSettings.Export(null, jsonWriter);
					
					json.Append(",");
				}
				
				// Add user and application common level settings
				using(TextWriter writer = new StringWriter(json))
				using(JsonWriter jsonWriter = new JsonTextWriter(writer))
				{
					json.Append("\n\t\"userAndApp\": ");
					Settings userAndAppSettings = SettingsManager.GetUserAndAppSettings(this.WebContext.Session.UserID, this.WebContext.Application.ID);

					userAndAppSettings.Export(null, jsonWriter);
				}
				
				json.Append(@"
};

");
	
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "ClientSideSettings", json.ToString(), true);
			}
			catch (Exception e)
			{
				m_nlog.ErrorException("Error when adding settings object", e);
			}
		}

		/// <summary>
		/// Make sure that there is a session cookie available, otherwise a page called via AJAX will just
		/// fail and not be able to redirect to the login page.
		/// </summary>
		protected virtual void AddSessionCheckClientScript()
		{
			if (!Page.ClientScript.IsClientScriptBlockRegistered("cookieCheck"))
			{
				// The session cookie name must match the one SessionCookie writes, otherwise every
				// page would redirect to the logout URL.
				String script = "if (document.cookie.indexOf('PrivitixSessionID') == -1) { window.location = '" + LogoutURL + "'; }\n";
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "cookieCheck", script, true);
			}
		}

        protected virtual bool UseCompressedScripts
        {
            get
            {
                // Only do database hit once per request
                if (m_bUseCompressedScripts == null)
                {
                Privitix.Directory.SiteSettings settings = Privitix.Directory.SettingsManager.GetSiteSettings();
                    m_bUseCompressedScripts = (bool)settings.GetValue(Privitix.Web.Application.SettingsKeys.SCRIPT_COMPRESSION, null, typeof(bool), m_bDefaultScriptCompression);
		        }
		        return m_bUseCompressedScripts.Value;
            }
        }

		/// <summary>
		/// The application's configured URL_LOGOUT is used when it exists. Otherwise the result is
		/// Index.aspx, with ?appid=N added when the cookie holds an application id above 0.
		/// </summary>
		public virtual String LogoutURL
		{
			get
			{
				String logoutURL = null;

				int iApplicationID = Privitix.Web.SessionCookie.Get(HttpContext.Current).ApplicationID;
				if (iApplicationID > 0)
				{
					// Secondly try load the logout url from settings
					try
					{
						ApplicationSettings settings = SettingsManager.GetApplicationSettings(iApplicationID);
						logoutURL = settings.GetValue(Privitix.Web.Application.SettingsKeys.URL_LOGOUT) as String;
					}
					catch (Exception e)
					{
						m_nlog.Error("Error loading logout url from settings. AppId = {0}", iApplicationID );
						m_nlog.ErrorException("Error loading logout url from settings", e);
					}
				}

				// Need to pass the application id to the logout URL
				if (logoutURL == null)
					logoutURL = m_strLogoutURL + (iApplicationID > 0 ? "?appid=" + iApplicationID : string.Empty);
				
				return logoutURL;
			}
		}

		public virtual String AdminURL
		{
			get
			{
				return m_strAdminURL;
			}
		}

		public virtual String HomeURL
		{
			get
			{
				return m_strHomeURL;
			}
		}

		protected virtual String Version
		{
			get
			{
				String version = "0.0.0.0";
				try
				{
					version = "3.0.0.2583";
				}
				catch (Exception e)
				{
					m_nlog.ErrorException("Error getting version", e);
					m_nlog.Error("Could not find version");
				}

				return version;
			}
		}

		public override void OnUserControlRequestContext(Privitix.Web.UI.UserControlBase ctrl, out Privitix.ApplicationContext context, out String strLanguageModuleName)
		{
			context = this.WebContext;
			strLanguageModuleName = "VehicleTracker";
		}
	}
}
