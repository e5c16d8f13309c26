/*
 * Code-behind for the shared master page: it builds the top menu, checks the session and emits
 * session and client script, and serves cached group DataSets to content pages. On a first load
 * with access checking on, Page_Load logs the user out unless the session user belongs to the
 * current application. Otherwise it runs m_setupMenu and registers the session object and
 * cookie-check scripts. It then translates the menu, registers the PullMessages callback and the
 * script plugins, and always writes the logout URL as a hidden field. Content pages configure it
 * through CurrentPage, SelectedGroupID, IsFromLogin and CheckAccess, and read group data through
 * properties that share one named TimeoutCache.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Cache;
using Privitix.Threading;
using PrivitixWeb = Privitix.Web;
using Privitix.Web.UI;
using Privitix.Web.Script.Plugin;
using System.Data.Common;
using NLog;

namespace WelmeRel.BuddyTracker.WebUI
{
	public class WelmeRelComMaster : MasterPageBase, ICallbackEventHandler
	{
		#region members
		/// <summary>
		/// Fallback for AddStartupScripts when the site settings hold no SCRIPT_COMPRESSION value.
		/// </summary>
		private bool m_bDefaultScriptCompression = true;
		/// <summary>
		/// When true, Page_Load skips the session and application-membership check, so a login page
		/// is not logged out before a session exists.
		/// </summary>
		private bool m_isFromLogin = false;
        /// <summary>
        /// Set to false through CheckAccess to skip the same first-load check that IsFromLogin
        /// skips.
        /// </summary>
        private bool m_bCheckAccess = true;
		/// <summary>
		/// Used by LogoutURL only when the application settings give no URL_LOGOUT value; the last
		/// known app id is appended as a query string.
		/// </summary>
		private string m_strLogoutURL = "Index.aspx";
		private string m_strHomeURL = "Home.aspx";
		private string m_strInviteURL = "Invite.aspx";
		private string m_strGroupsURL = "Groups.aspx";
		private string m_strGroupBrowserURL = "GroupBrowser.aspx";
		private string m_strAdminURL = "Admin.aspx";
		private string m_strLicenseURL = "License.aspx";
		private string m_strInstallURL = "Install.aspx";
		private string m_strPreferencesURL = "Preferences.aspx";
		private string m_strPublicGroupURL = "PublicGroup.aspx";
		private string m_strCommonScriptBaseDir = "../CommonScripts";
		private string m_strCallaVexScriptBaseDir = "../CallaVexScripts";
		private string m_strCustomScriptsDir = "~/Resources/BuddyTracker/CustomScripts";
		private string m_strServiceDir = "../Services";
        
		private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Name of the shared TimeoutCache instance that holds every group DataSet kept here.
        /// m_ResetCachedGroups clears the whole instance, not just one key.
        /// </summary>
        private const string DATASET_CACHE_NAME = "dsCache";
		
		
		/// <summary>
		/// Per-instance references to DataSets taken from the shared cache, so repeated property
		/// reads in one request don't query the cache again.
		/// </summary>
		DataSet dsGroupByApplication = null;
		DataSet m_dsTopMemberGroups = null;
		DataSet m_dsGroupsLatestCreated = null;
		DataSet dsGroupMembers = null;

        /// <summary>
        /// Written by content pages through CurrentPage and read by the glow setters to choose
        /// which menu class to restore.
        /// </summary>
        CurrentWelmeRelSubPage m_currentPage;
        private DataSet m_singleGroupData;
        private DataSet m_dsGroupData = null;

        protected HtmlForm form1;
        protected ContentPlaceHolder ContentPlaceHolderMenu;
        protected Literal BT_MASTER_TOPMENU_LOGEDINAS;
        protected Label LabelLogedInAs;
        protected LinkButton LinkButtonMapsTxt;
        protected HtmlGenericControl divHomeBottom;
        protected LinkButton LinkButtonInviteTxt;
        protected HtmlGenericControl divInviteBottom;
        protected LinkButton LinkButtonGroupTxt;
        protected HtmlGenericControl divGroupsBottom;
        protected LinkButton LinkButtonPrefsTxt;
        protected HtmlGenericControl divPrefBottom;
        protected Literal BT_MASTER_TOPMENU_HELP;
        protected HtmlGenericControl divHelpBottom;
        protected PlaceHolder PlaceHolderAdminMenu;
        protected LinkButton LinkButtonAdmin;
        protected HtmlGenericControl divAdminBottom;
        protected LinkButton LinkButtonLogOutTxt;
        protected HtmlGenericControl divLogoutBottom;
        protected ContentPlaceHolder ContentPlaceHolderMain;
        protected ContentPlaceHolder ContentPlaceHolderFooter;
        protected Label LabelVersion;
        #region Menu ICONS Check
        /// <summary>
        /// Set to true if there is a new invite that the user did not see
        /// </summary>
        public bool InviteIconGlow
        {
            // True marks the invite tab with menuEvent. False restores menuSelected when Invite is
            // the current page and menuUnSelected otherwise. The last class written wins, so a
            // later true replaces the menuSelected class set by CurrentPage.
            set
            {
                m_bInviteIconGlow = value;
                if (value == true)
                {
                    this.divInviteBottom.Attributes.Add("Class", "menuEvent");
                }
                else //(value == false)
                {
                    if (CurrentPage == CurrentWelmeRelSubPage.Invite)
                    {
                        this.divInviteBottom.Attributes.Add("Class", "menuSelected");
                    }
                    else
                    {
                        this.divInviteBottom.Attributes.Add("Class", "menuUnSelected");
                    }
                }
            }
            get
            {
                return m_bInviteIconGlow;
            }
        }
        /// <summary>
        /// Set to true if there is a new group that the user did not see 
        /// </summary>
        public bool GroupIconGlow
        {
            set
            {
                // Same scheme as InviteIconGlow, but for the groups tab, which counts as selected
                // when the current page is GroupBrowser.
                m_bGroupIconGlow = value;
                if (value == true)
                {
                    this.divGroupsBottom.Attributes.Add("Class", "menuEvent");
                }
                else // (value == false) 
                {
                    if (CurrentPage == CurrentWelmeRelSubPage.GroupBrowser)
                    {
                        this.divGroupsBottom.Attributes.Add("Class", "menuSelected");
                    }
                    else
                    {
                        this.divGroupsBottom.Attributes.Add("Class", "menuUnSelected");
                    }
                }
            }
            get
            {
                return m_bGroupIconGlow;
            }
        }
       
        bool m_bGroupIconGlow = false;
        bool m_bInviteIconGlow = false;
        #endregion
		#endregion
		#region events
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Stays true unless the session check fails; a false value skips translation and
            // script setup because LogOut has already redirected.
            bool bPageOk = true;

            //if we have a session and we is not logging in we accept the cookie (else we will overight the MasterPage on the login page
            if (Page.IsPostBack == false && m_isFromLogin == false && m_bCheckAccess == true)
            {

                m_logger.Trace("Enter page_load, check for session");
                try
                {
                    // With no session, neither the menu setup nor LogOut runs, and bPageOk stays
                    // true; the username lookup below is wrapped in its own try for that case.
                    if (PrivitixSession != null)
                    {
                        // Only users of the current application get the menu and session scripts.
                        // Any other user, or any exception raised during the check, leads to
                        // LogOut.
                        if (BuddyTrackerApp.IsInApplication(PrivitixSession.UserID))
                        {
                            m_setupMenu();

                            AddPrivitixSessionClientScript();
                            AddSessionCheckClientScript();
                        }
                        else
                        {
                            bPageOk = false;
                            LogOut();
                        }
                    }
                }
                catch
                {
                    bPageOk = false;
                    LogOut();
                }
            }

            if (bPageOk)
            {
                // Runs on every request, postbacks included, whenever the session check above did
                // not fail.
                this.Translate();
                this.setupClientScripts();

                // Be sure the class is instantiated explicitly to get all dependencies right.
                PluginManager pm = new PluginManager();
                // The plugin scripts are chosen for this application id and the current session.
                pm.IncludeScriptPlugin(BuddyTrackerApp.ID, System.Web.HttpContext.Current, WebContext.Session);
                
                //username
                try
                {
                    // Encoded so the username renders as text rather than markup. If the session
                    // is missing, the dereference throws and the empty catch leaves both labels
                    // unchanged.
                    LabelLogedInAs.Text = HttpUtility.HtmlEncode(PrivitixSession.User.Username);
                    LabelVersion.Text = GetVersion();
                }
                catch
                {
                }
            }

            // Always add Logout URL in header to allow client side code
            // to figure out where to go.
            try
            {
                // Outside the bPageOk block, so client-side code can find the logout target on
                // every load, whatever the outcome of the check.
                Page.ClientScript.RegisterHiddenField("LogoutUrl", this.LogoutURL);
            }
            catch
            {
                // Nothing to do if this fails...
            }
		}

        /// <summary>
        /// Reads every menu label from the BuddyTracker language module. The admin link is
        /// translated even while PlaceHolderAdminMenu is hidden.
        /// </summary>
        public void Translate()
        {
            #region menu translation
            BT_MASTER_TOPMENU_LOGEDINAS.Text = Lang.Server["BT_MASTER_TOPMENU_LOGEDINAS"];
            LinkButtonMapsTxt.Text = Lang.Server["BT_MASTER_TOPMENU_MAPS"];
            LinkButtonInviteTxt.Text = Lang.Server["BT_MASTER_TOPMENU_INVITE"];
            LinkButtonGroupTxt.Text = Lang.Server["BT_MASTER_TOPMENU_GROUPS"];
            LinkButtonPrefsTxt.Text = Lang.Server["BT_MASTER_TOPMENU_PREFS"];
            BT_MASTER_TOPMENU_HELP.Text = Lang.Server["BT_MASTER_TOPMENU_HELP"];
            LinkButtonLogOutTxt.Text = Lang.Server["BT_MASTER_TOPMENU_LOGOUT"];
            //Admin menu
            LinkButtonAdmin.Text = Lang.Server["BT_MASTER_TOPMENU_ADMIN"];
            #endregion
        }

		/// <summary>
		/// Builds a language key from a right name, e.g. "manage" gives
		/// "BT_MASTER_ADMINRIGHT_MANAGE"; a null name yields just the prefix.
		/// </summary>
		public string GetAdminRightLanguageKey(string strAdminRightName)
		{
			return "BT_MASTER_ADMINRIGHT_" + (strAdminRightName ?? "").ToUpper();
		}
		/// <summary>
		/// Same scheme as GetAdminRightLanguageKey with the group-right prefix, e.g. "owner" gives
		/// "BT_MASTER_GROUPRIGHT_OWNER".
		/// </summary>
		public string GetGroupRightLanguageKey(string strGroupRightName)
		{

			return "BT_MASTER_GROUPRIGHT_" + (strGroupRightName ?? "").ToUpper();
		}

		/// <summary>
		/// Emits a global script object with app id, selected group, user id, hash and user name.
		/// It is called from Page_Load and from the SelectedGroupID setter. ClientScriptManager
		/// keeps only the first block registered for a type and key, so ActiveGroup reflects
		/// SelectedGroupID at the first call in the request.
		/// </summary>
		public void AddPrivitixSessionClientScript()
        {
            // When the page derives from PageBase, its client context script is registered before
            // this block.
            if (Page is PageBase)
            {
                ((PageBase)Page).AddClientContextScript();
            }
			
			int iUserId = WebContext.Session.User.ID; 
			string strUsername = WebContext.Session.User.Username;
			
				// URL-encoding the result also turns quote characters into escapes, so the value
				// cannot end the double-quoted string it is placed in.
				string strHash = Server.UrlEncode(CryptoHelper.EncryptUsernamePassword(WebContext.Session.User.Username,WebContext.Session.User.Credentials.PasswordHash));
                // The ids are inserted as bare numbers; ActiveGroup is -1 when no group id is
                // stored in ViewState. The user name goes through JavaScriptStringEncode.
                string strClientScript = "var Privitix_Session = { DEPRECATED: 'Use Context.Session', ApplicationId: " + LastKnownAppID + ", ActiveGroup: " + SelectedGroupID +
						", UserId: " + iUserId +
						", Hash: \"" + strHash +
						"\", UserName: \"" + HttpUtility.JavaScriptStringEncode(strUsername) +
						"\"};\n";

                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "privitix_session", strClientScript, true);
			
		}
		
		/// <summary>
		/// In the browser, redirects to LogoutURL when document.cookie lacks PrivitixSessionID. The
		/// block carries its own script tags, so it is registered without the addScriptTags flag,
		/// and the key guard keeps it to one copy.
		/// </summary>
		protected void AddSessionCheckClientScript()
		{
			if (! Page.ClientScript.IsClientScriptBlockRegistered("cookieCheck"))
			{
				// Add Javascript to go to logout url if we detect there is no cookie
                    string strClientScript = "<script type=\"text/javascript\">if(document.cookie.indexOf('PrivitixSessionID') == -1){ window.location = '" + LogoutURL + "'; } </script>";
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(),"cookieCheck",strClientScript);
			}
		}
		public void AddStartupScripts()
		{
            // A missing compression value falls back to m_bDefaultScriptCompression (true); a
            // stored value is cast to bool.
            SiteSettings settings = SettingsManager.GetSiteSettings();
            object csval = settings.GetValue(PrivitixWeb.Application.SettingsKeys.SCRIPT_COMPRESSION);
            bool isCompressed = csval != null ? (bool)csval : m_bDefaultScriptCompression;
            PrivitixWeb.ScriptIncludes includeMask = PrivitixWeb.ScriptIncludes.Buddytracker;
		
            // Only the Home page adds the GMap flag, giving the mask Buddytracker | GMap; every
            // other page gets Buddytracker alone.
            if (CurrentPage == CurrentWelmeRelSubPage.Home)
            {
                includeMask = includeMask | PrivitixWeb.ScriptIncludes.GMap;
            }

            Privitix.Web.CompressMode cm = isCompressed ? PrivitixWeb.CompressMode.Compressed : PrivitixWeb.CompressMode.Uncompressed;

            PrivitixWeb.ScriptManager scm = new PrivitixWeb.ScriptManager();
            scm.DefaultCulture = WebContext.Locale.CultureInfo;
            scm.RegisterScriptIncludes(includeMask,Page,cm);

		}

		/// <summary>
		/// Registers the client-side translation service for this application and the current
		/// language. A failure is logged with its message only, so the page still renders without
		/// it.
		/// </summary>
		public void AddPhraseBook()
		{
            try
            {
                PrivitixWeb.ScriptManager scm = new PrivitixWeb.ScriptManager();
                scm.DefaultCulture = WebContext.Locale.CultureInfo;
                scm.RegisterServiceInclude(PrivitixWeb.ServiceIncludes.ClientTranslation,
                                           BuddyTrackerApp.ID, Lang.Name, Page);
            }
            catch (Exception e)
            {
                m_logger.Error("Error adding Client side translation.", e.Message);
            }
		}




		public void AddGoogleMap()
		{

            SiteSettings ss = SettingsManager.GetSiteSettings();
            string thirdPartyMap = ss.GetValue(Privitix.Web.Application.SettingsKeys.THIRD_PARTY_MAP_TYPE) as string;

            // A missing map type is stored as "GMap" under a TimedLock on the settings object. The
            // settings cache is then reset so later reads see the new value.
            if (thirdPartyMap == null)
            {
                thirdPartyMap = "GMap";
                using (TimedLock.Lock(ss))
                {
                    ss.SetValue(Privitix.Web.Application.SettingsKeys.THIRD_PARTY_MAP_TYPE, thirdPartyMap);
                    ss.Update();
                }
                SettingsManager.ResetSiteSettingsCache();
            }

            // "GMap" is the only handled type; any other stored value is logged as an error and no
            // map script is added.
            if (thirdPartyMap == "GMap")
            {
                // Registered once per page under the key "gmap"; a missing API key becomes an
                // empty key parameter in the URL.
                if (!Page.ClientScript.IsClientScriptIncludeRegistered("gmap"))
                {
                    string gmapkey = ss.GetValue(Privitix.Web.Application.SettingsKeys.GOOGLE_MAP_KEY) as string;
                    gmapkey = gmapkey ?? string.Empty;

                    this.Page.ClientScript.RegisterClientScriptInclude("gmap",
                            string.Format("http://maps.google.com/maps?file=api&v=2.s&key={0}&sensor=false", gmapkey));
                }
            }
            else
            {
                m_logger.Error("invalid map type: {0}", thirdPartyMap);
            }
		}

        public void AddServiceIncludes()
        {
            try
            {
            }
            catch (Exception e)
            {
                m_logger.Error("Error adding ServiceIncludes", e.Message);
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Defines the client function PullMessages(arg, context), which sends an ASP.NET callback
        /// to this master. GetCallbackResult builds the reply, and the browser passes it to a
        /// client function named ReceiveServerData.
        /// </summary>
        protected void setupClientScripts()
        {
            if (!Page.ClientScript.IsClientScriptBlockRegistered("PullMessages"))
            {
                System.Web.UI.ClientScriptManager cm = Page.ClientScript;

                String cbReference = cm.GetCallbackEventReference(this, "arg", "ReceiveServerData", "");
                String cbScript = "function PullMessages(arg, context) {" + cbReference + "; }";
                cm.RegisterStartupScript(this.GetType(), "PullMessages", cbScript, true);
            }
        }
        #endregion
		#region public methods
        /// <summary>
        /// Must be set before the master's Page_Load runs; setting it from a content page's
        /// Page_Load meets that order.
        /// </summary>
        public bool IsFromLogin
        {
            set
            {
                m_isFromLogin = value;
            }
            get
            {
                return m_isFromLogin;
            }
        }
        public string HomeURL
        {
            get
            {
                return m_strHomeURL;
            }
        }
		public string GroupURL
		{
			get
			{
				return m_strGroupsURL;
			}
		}
		public string GroupBrowserURL
		{
			get
			{
				return m_strGroupBrowserURL;
			}
		}
        /// <summary>
        /// Reads URL_LOGOUT from the settings of the last known application. An error is logged and
        /// treated like a missing value. For example, app 7 with no setting gives
        /// "Index.aspx?appid=7", while app 0 gives "Index.aspx".
        /// </summary>
        public string LogoutURL
        {
            get
            {
                string redirectUrl = null;
                try
                {

                    ApplicationSettings appSettings = SettingsManager.GetApplicationSettings(LastKnownAppID);
                    redirectUrl = appSettings.GetValue(PrivitixWeb.Application.SettingsKeys.URL_LOGOUT) as string;
                }
                catch(Exception ex)
                {
                    m_logger.Error("Error loading logout url from settings. AppId = {0}", LastKnownAppID);
                    m_logger.ErrorException("Error loading logout url from settings", ex);
                }

                if (redirectUrl == null)
                {
                    redirectUrl = this.m_strLogoutURL + (LastKnownAppID > 0 ? "?appid=" + LastKnownAppID : string.Empty);
                }
                return redirectUrl;
            }
        }
		public string AdminURL
		{
			get
			{
				return m_strAdminURL;
			}
		}
		public string LicenseURL
		{
			get
			{
				return m_strLicenseURL;
			}
		}
		public string InstallURL
		{
			get
			{
				return m_strInstallURL;
			}
		}
		
		public string PublicGroupURL
		{
			get
			{
				return m_strPublicGroupURL;
			}
		}
        /// <summary>
        /// False disables the first-load session check in Page_Load; it must be set before that
        /// runs, as with IsFromLogin.
        /// </summary>
        public bool CheckAccess
        {
            get { return m_bCheckAccess; }
            set { m_bCheckAccess = value; }
        }
		/// <summary>
		/// Kept in ViewState, so the value survives postbacks of the same page. A missing or
		/// unparsable entry reads as -1.
		/// </summary>
		public int SelectedGroupID
		{
			get
			{
                int iGroupId = -1;
                if (this.ViewState["groupId"] != null)
                {
                    try
                    {
                        iGroupId = int.Parse(this.ViewState["groupId"].ToString());
                    }
                    catch { }
                }

				return iGroupId;
			}
			set
			{
				this.ViewState["groupId"] = value;
				// Re-registers the session script so ActiveGroup can carry the new id, subject to
				// the first-registration rule noted in AddPrivitixSessionClientScript.
				this.AddPrivitixSessionClientScript();

                m_logger.Trace("Setting new SelectedGroup = {0}", value);
			}
		}

        public int LastKnownAppID
        {
            // Read from the session cookie on every access rather than stored, so it reflects the
            // cookie as it is at that moment.
            get { return PrivitixWeb.SessionCookie.Get(this.Context).ApplicationID; }
        }
		
		public CurrentWelmeRelSubPage CurrentPage
		{
			get
			{
				return m_currentPage;
			}
			set
			{
				// Marks the matching menu div as menuSelected and sets a translated page title.
				// PublicGroup sets only the title, and values not listed are stored without
				// further effect.
				m_currentPage = value;
                m_logger.Trace("CurrentPage = {0}", value);
				
				switch(value)
				{
					case CurrentWelmeRelSubPage.Home :
						this.divHomeBottom.Attributes.Add("Class","menuSelected");
					    Page.Title = Lang.Server["BT_PAGE_TITLE_HOME"];

					break;
					case CurrentWelmeRelSubPage.GroupBrowser :
						this.divGroupsBottom.Attributes.Add("Class","menuSelected");
					    Page.Title = Lang.Server["BT_PAGE_TITLE_GROUPS"];
					break;
					case CurrentWelmeRelSubPage.Invite :
						this.divInviteBottom.Attributes.Add("Class","menuSelected");
					    Page.Title = Lang.Server["BT_PAGE_TITLE_INVITE"];
						// Make logout work when pressing enter in password field
						Page.Form.DefaultButton=this.LinkButtonLogOutTxt.UniqueID;
					break;
					case CurrentWelmeRelSubPage.Preferences :
						this.divPrefBottom.Attributes.Add("Class","menuSelected");
					    Page.Title = Lang.Server["BT_PAGE_TITLE_PREF"];
					break;
					case CurrentWelmeRelSubPage.Admin :
						this.divAdminBottom.Attributes.Add("Class","menuSelected");
					    Page.Title = Lang.Server["BT_PAGE_TITLE_ADMIN"];
					break;
					case CurrentWelmeRelSubPage.PublicGroup :
					    Page.Title = Lang.Server["BT_PAGE_TITLE_PUBGROUP"];
					break;
				}
			}
		}
        public void m_ResetCachedGroups()
        {
            // Clears every entry in the shared dsCache instance, including other applications' and
            // other groups' keys. DataSets already held in this instance's fields are not reset.
            CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).Clear();
        }
		#region Session methods
		public override bool OnSessionException(Exception ex)
		{

			// The base handler runs first; the user is then logged out, and true is returned.
			base.OnSessionException(ex);

			m_logger.Warn("SessionException logging out");

			LogOut();

			return true;

		}

        public Language.Module Lang
        {
            get
            {
                // All translations on this master come from the "BuddyTracker" module of the
                // current locale.
                return WebContext.Locale.Lang["BuddyTracker"];
            }
        }

        /// <summary>
        /// Gets the application which is always bound to WebContext
        /// </summary>
        public BuddyTrackerApplication BuddyTrackerApp
        {
            get
            {
                return WebContext.Application as BuddyTrackerApplication;
            }
        }

        /// <summary>
        /// Gets the session which is always bound to WebContext
        /// </summary>
        public Session PrivitixSession
        {
            get
            {
                return WebContext.Session;
            }
        }

		public DataSet m_getGroupData(int iGroupId)
		{
			// Cached per group for five minutes under "dsGroup_<id>", e.g. id 42 uses
			// "dsGroup_42". For an id of zero or below, a warning is logged and the field is
			// returned as it stands, which is null unless an earlier call filled it.
			if(iGroupId > 0)
			{

                m_singleGroupData = CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).GetItem("dsGroup_" + iGroupId) as DataSet;
                if (m_singleGroupData == null)
                {
                    // DataSet.Copy duplicates structure and data, so the relations added next go
                    // onto the cached copy only.
                    m_singleGroupData = BuddyTrackerApp.GetCommunityGroupWithRelationTables(iGroupId).Copy();
                    AddFullUserGroupsRelations(m_singleGroupData);
                    CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).Insert("dsGroup_" + iGroupId, m_singleGroupData, DateTime.Now.AddMinutes(5));
                }
			}
			else
			{
				m_logger.Warn("Try to get group for group_id -1");
			}
			return m_singleGroupData;
		}

        public DataSet GetGroupDataFullRelations
        {
            get
            {
                try
                {
                    if (dsGroupByApplication == null)
                    {
                        // The key joins "dsAllGroups" and the application id, e.g. "dsAllGroups3"
                        // for app 3, so each application has its own entry for five minutes.
                        dsGroupByApplication = CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).GetItem("dsAllGroups" + BuddyTrackerApp.ID.ToString()) as DataSet;
                        m_logger.Trace("Check groupData in cache: DataSet = {0}", dsGroupByApplication);
                    }

                    if (dsGroupByApplication == null)
                    {
                        m_logger.Debug("Load group data");
                        dsGroupByApplication = BuddyTrackerApp.GetCommunityGroupsWithRelationTables().Copy();
                        AddFullUserGroupsRelations(dsGroupByApplication);

                        CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).Insert("dsAllGroups" + BuddyTrackerApp.ID.ToString(), dsGroupByApplication, DateTime.Now.AddMinutes(5));
                    }
                    m_logger.Trace("GroupDataLoaded");
                }
                catch (SessionExpiredException)
                {
                    // An expired session logs the user out instead of returning partial data.
                    LogOut();
                }
                return dsGroupByApplication;
            }
        }

        public DataSet GetGroupMemberTopList
        {
            get
            {
                if (m_dsTopMemberGroups == null)
                    m_dsTopMemberGroups = CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).GetItem("dsTopMemberGroup" + BuddyTrackerApp.ID.ToString()) as DataSet;
                
                if (m_dsTopMemberGroups == null) 
                {
                    m_logger.Debug("Load group data");
                    // Holds the top 20 groups without added relations, cached for one hour per
                    // application under "dsTopMemberGroup<id>".
                    m_dsTopMemberGroups = BuddyTrackerApp.GetTopMemberGroups(20).Copy();

                    CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).Insert("dsTopMemberGroup" + BuddyTrackerApp.ID.ToString(), m_dsTopMemberGroups, DateTime.Now.AddHours(1));
                }

                return m_dsTopMemberGroups;
            }
        }
        public DataSet GetLastCreatedTopList
        {
            get
            {
                if (m_dsGroupsLatestCreated == null)
                    m_dsGroupsLatestCreated = CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).GetItem("dsLatestCreatedGroup" + BuddyTrackerApp.ID.ToString()) as DataSet;

                if (m_dsGroupsLatestCreated == null)
                {
                    m_logger.Debug("Load group data");
                    // Holds the 20 latest created groups, cached for one hour per application
                    // under "dsLatestCreatedGroup<id>".
                    m_dsGroupsLatestCreated = BuddyTrackerApp.GetLatestCreatedGroups(20).Copy();

                    CacheFactory<TimeoutCache>.GetCacheInstance(DATASET_CACHE_NAME).Insert("dsLatestCreatedGroup" + BuddyTrackerApp.ID.ToString(), m_dsGroupsLatestCreated, DateTime.Now.AddHours(1));
                }

                return m_dsGroupsLatestCreated;
            }
        }

		
		public DataSet m_GroupMembers(int iGroupId)
		{
			try
			{
				// Loaded straight from the application without the shared cache; an expired
				// session leads to LogOut.
				if(dsGroupMembers == null)
				{
					if(dsGroupMembers == null)
					{
						dsGroupMembers = BuddyTrackerApp.GetGateUsersByGroup(iGroupId);
					}
				}
			}
			catch (SessionExpiredException)
			{
				LogOut();
			}
			return dsGroupMembers;
		}
		public DataSet GroupDataByUserFullRelations
		{
			get
			{

                try
                {

                    Session session = PrivitixSession;
                    // Depends on the session user, so it is not put in the shared cache. It is
                    // loaded at most once per page instance, and stays null when there is no
                    // session.
                    if (m_dsGroupData == null && session != null)
                    {
                        User user = session.User;
                        m_dsGroupData = BuddyTrackerApp.GetGroupsWithRightsRelationsByUser(user);
                        AddFullUserGroupsRelations(m_dsGroupData);
                        m_logger.Debug("GroupData for user = {0} loaded", user);
                    }
                }
                catch (SessionExpiredException)
                {
                    LogOut();
                }

                return m_dsGroupData;
			}
		}

		/// <summary>
		/// Relations are needed to do DataRelationRow.GetParentRow and GetChildRows
		/// </summary>
		public void AddFullUserGroupsRelations(DataSet dsGroups)
		{
            m_logger.Trace("Enter DataSet = {0}", dsGroups);

			// make the relation GroupRightRow.GetParentRow("relation")
			if(!dsGroups.Relations.Contains("group_to_user_groups"))
			{
                m_logger.Trace("Adding Relation = 'group_to_user_groups'");
                
                DataRelation dr = new DataRelation("group_to_user_groups", dsGroups.Tables["groups"].Columns["group_id"],
                                                   dsGroups.Tables["user_groups"].Columns["group_id"], false);
				dsGroups.Relations.Add(dr);
			}
			// make the relation GroupRightRow.GetParentRow("relation")
			if(!dsGroups.Relations.Contains("group_rights_to_user_groups"))
			{
                m_logger.Trace("Adding Relation = 'group_rights_to_user_groups'");

                DataRelation dr = new DataRelation("group_rights_to_user_groups", dsGroups.Tables["group_rights"].Columns["group_right_id"],
												  dsGroups.Tables["user_groups"].Columns["group_right_id"], false);
				dsGroups.Relations.Add(dr);
			}
			//make the relation GroupRightRow.GetChildRows("relation")
			if(!dsGroups.Relations.Contains("admin_rights_to_user_groups"))
			{
                m_logger.Trace("Adding Relation = 'admin_rights_to_user_groups'");

                DataRelation dr = new DataRelation("admin_rights_to_user_groups", dsGroups.Tables["admin_rights"].Columns["admin_right_id"],
												   dsGroups.Tables["user_groups"].Columns["admin_right_id"], false);
				dsGroups.Relations.Add(dr);
			}

            m_logger.Trace("Exit");
		}
		/// <summary>
		/// Tells if the user has any groups or own any groups. 
		/// </summary>
		public void m_setupMenu()
		{
			m_logger.Trace("Enter");
			if (PrivitixSession != null)
			{
                if (BuddyTrackerApp.IsInAdmin(PrivitixSession.User))
                {
					this.PlaceHolderAdminMenu.Visible = true;
				}
				
					// Check for new invites
                int numInvites = BuddyTrackerApp.GetBuddyListInvitesByUser(PrivitixSession.User).Count;
                // Does the user have any groups that the user is ownder or moderator
                int numProspects = BuddyTrackerApp.GetCommunityGroupsWithProspectsByOwnerOrModerator(PrivitixSession.User).Tables[0].Rows.Count;

                if (numInvites > 0)
                {

                    m_logger.Trace("Found {0} Invites for User = {1}", numInvites, PrivitixSession.User);
                    InviteIconGlow = true;
                }
                if (numProspects > 0)
                {
                    m_logger.Trace("Found {0} Prospects for User = {1}", numProspects, PrivitixSession.User);
                    GroupIconGlow = true;
                }
               
			}
            m_logger.Trace("Exit");
            
		}
	#endregion
	#endregion
		#region Menu Items
		/// <summary>
		/// Redirect with endResponse false lets the current request finish its lifecycle instead of
		/// ending at this call.
		/// </summary>
		protected void LinkButtonMaps_Click(object sender, System.EventArgs e)
		{	
            m_logger.Debug("Redirect to {0}",  m_strHomeURL);
			Response.Redirect(m_strHomeURL, false);
		}
		protected void LinkButtonInvite_Click(object sender, System.EventArgs e)
		{
            m_logger.Debug("Redirect to {0}", m_strInviteURL);
			Response.Redirect(m_strInviteURL, false);
		
		}
		protected void LinkButtonGroups_Click(object sender, System.EventArgs e)
		{
            m_logger.Debug("Redirect to {0}", m_strGroupBrowserURL);
			Response.Redirect (m_strGroupBrowserURL, false);
		}
		protected void LinkButtonPrefs_Click(object sender, System.EventArgs e)
		{
            m_logger.Debug("Redirect to {0}", m_strPreferencesURL);
			Response.Redirect(m_strPreferencesURL, false);
		}
		
		protected void LinkButtonAdmin_Click(object sender, System.EventArgs e)
		{
            m_logger.Debug("Redirect to {0}", m_strAdminURL);
			Response.Redirect(m_strAdminURL, false);
		}
		protected void LinkButtonLogout_Click(object sender, System.EventArgs e)
		{
			this.LogOut();
		}
		/// <summary>
		/// Used to move off page when using ajax and using back button
		/// </summary>
		public void LogOut()
		{
			// redirect is done before session.LogOut or a session lost error will happen. (on client or here)
			string redirectURL = this.LogoutURL;

			// Kill the session cookie
		    PrivitixWeb.SessionCookie cookie = PrivitixWeb.SessionCookie.Get(this.Context);
            // The URL was read above because LogoutURL takes the app id from this same cookie;
            // clearing it first would drop the appid parameter.
            cookie.Clear();

			// Ending the response stops processing here, so code after a LogOut call in callers is
			// normally not reached.
			Response.Redirect(redirectURL, true);
			
		}
        
		#endregion
		#region ICallbackEventHandler Members
		/// <summary>
		/// Answers PullMessages, e.g. 2 invites and 1 prospect group give "{inv:2,prosp:1}". The
		/// keys are unquoted, so this is a script object literal rather than strict JSON. With no
		/// session, both counts are 0.
		/// </summary>
		public string GetCallbackResult()
		{
			int iNumInv = 0;
			int iNumProspects = 0;
			if(PrivitixSession != null)
			{
				iNumInv = BuddyTrackerApp.GetBuddyListInvitesByUser(PrivitixSession.User).Count;
				iNumProspects = BuddyTrackerApp.GetCommunityGroupsWithProspectsByOwnerOrModerator(PrivitixSession.User).Tables[0].Rows.Count;
			}

			return "{inv:" + iNumInv + ",prosp:" + iNumProspects + "}";
		}

		/// <summary>
		/// The argument sent by PullMessages is not used; GetCallbackResult computes its reply from
		/// the session alone.
		/// </summary>
		public void RaiseCallbackEvent(string eventArgument)
		{
		}
		#endregion
		#region ServerMethod
		/// <summary>
		/// Supplies the fixed version text shown in LabelVersion by Page_Load.
		/// </summary>
		public string GetVersion()
		{
			string sVersion = "0.0.0.0";
			try
			{
                sVersion = "3.0.0.2583";
			}
			catch(Exception e)
			{
				m_logger.Error("Could not find version msg: {0}", e.Message);
			}
			
			return sVersion;
		}
		#endregion
    }
}
