/*
 * Serves a public page for one group of one application, named by the groupname and appid query
 * values. Page_Load parses appid into m_iAppId and checks through m_GroupExist that the group
 * loads. If it does, Page_Load fills the title, label and hidden fields and registers the client
 * scripts; if not, it redirects to the index page. Locale, PrivitixSession and BuddyTrackerApp
 * each build their object on first read and keep it in a field. BuddyTrackerApp needs m_iAppId, so
 * reading it or Locale before Page_Load sets the id leaves the application null. The lifecycle
 * overrides add only debug logging around the base calls.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WelmeRel.BuddyTracker.WebUI
{
    public class PublicGroup : Privitix.Web.UI.PageBase
    {
        #region NLog
        /// <summary>
        /// Logger
        /// </summary>
        private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region Overload function for debugging logged users
        /// <summary>
        /// OnPreInit function
        /// </summary>
        /// <param name="e">The EventArgs</param>
        protected override void OnPreInit(System.EventArgs e)
        {
            m_logger.Debug("OnPreInit");
            base.OnPreInit(e);
        }

        /// <summary>
        /// OnPreRender function
        /// </summary>
        /// <param name="e">The EventArgs</param>
        protected override void OnPreRender(System.EventArgs e)
        {
            m_logger.Debug("OnPreInit Page");
            base.OnPreRender(e);
        }

        /// <summary>
        /// OnUnload function
        /// </summary>
        /// <param name="e">The EventArgs</param>
        protected override void OnUnload(System.EventArgs e)
        {
            m_logger.Debug("OnUnload Page");
            base.OnUnload(e);
        }

        /// <summary>
        /// Render
        /// </summary>
        /// <param name="writer">HtmlTextWriter</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Logging after the base call means this entry marks that all page output has been
			// written.
			base.Render(writer);
            m_logger.Debug("After Render Page");
		}
        #endregion


        #region Attributes
        /// <summary>
        /// Filled by the Locale property on first read; null means not built yet for this page
        /// instance.
        /// </summary>
        private Privitix.Localization.Locale m_locale = null;

        /// <summary>
        /// Relative bases used by m_RegisterServiceIncludes, so the browser resolves them against
        /// the page's URL, one folder up.
        /// </summary>
        private const string m_strServiceDir = "../Services";
        private const string m_strCommonScriptBaseDir = "../CommonScripts";
        private const string m_strCallaVexScriptBaseDir = "../CallaVexScripts";

        /// <summary>
        /// Application Id
        /// </summary>
        private int m_iAppId = -1;

        /// <inheritdoc/>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        /// <inheritdoc/>
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hfGroupName;
        /// <inheritdoc/>
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hfAppId;
        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.Label lblGroupName;
        /// <inheritdoc/>
        protected global::System.Web.UI.WebControls.Label LabelVersion;
        #endregion
        #region Page_Load
        /// <summary>
        /// When either query value is missing or empty, no group data is set and only the version
        /// label is filled.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!string.IsNullOrEmpty(Request.QueryString["groupname"]) && !string.IsNullOrEmpty(Request.QueryString["appid"]))
            {
                string strGroupName = Request.QueryString["groupname"];
                string strAppId = Request.QueryString["appid"];
                // int.Parse throws for a non-integer appid, so such a request ends in an exception
                // rather than the redirect. Setting m_iAppId here is what lets BuddyTrackerApp
                // load later.
                m_iAppId = int.Parse(strAppId);
 
                    if (m_GroupExist(strGroupName, m_iAppId))
                    {
                        // Only the label text is HTML-encoded here; the title and hidden field
                        // receive the raw query value.
                        Page.Title = "welmerel.com/" + strGroupName;
                        this.lblGroupName.Text = Server.HtmlEncode(strGroupName);
                        hfGroupName.Value = strGroupName;
                        // Stores the query string, not m_iAppId, so for example "007" stays "007"
                        // although it parsed to 7.
                        hfAppId.Value = strAppId;
                        // Scripts are registered only for an existing group, so the redirect
                        // branch emits none.
                        m_RegisterServiceIncludes(m_iAppId);
                    }
                    else
                    {
                        // Response.Redirect(string) ends the response, so the version label below
                        // is not set on this path.
                        Response.Redirect("../Index.aspx");
                    }
            }

            // Runs for every request that reaches it, including ones without query values.
            LabelVersion.Text = GetVersion();
        }
        #endregion

        #region RegisterServiceIncludes
        /// <summary>
        /// Registra los 4 javascript de servicios (WelmeRelServer.js, GpsTracking.js, Async.js, Base.js)
        /// </summary>
        private void m_RegisterServiceIncludes(int iAppId)
        {
            // Each include is registered under its key at most once, and the script tags follow
            // the order of these calls: Base, Async, the server script, then GpsTracking.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("Base"))
                Page.ClientScript.RegisterClientScriptInclude("Base", m_strCommonScriptBaseDir + "/MochiKit/Base.js");

            if (!Page.ClientScript.IsClientScriptIncludeRegistered("Async"))
                Page.ClientScript.RegisterClientScriptInclude("Async", m_strCommonScriptBaseDir + "/MochiKit/Async.js");

            if (!Page.ClientScript.IsClientScriptIncludeRegistered("WelmeRel_Server"))
                Page.ClientScript.RegisterClientScriptInclude("WelmeRel_Server", m_strCallaVexScriptBaseDir + "/WelmeRel.Online/welmerelserver.js");

            if (!Page.ClientScript.IsClientScriptIncludeRegistered("GpsTracking"))
            {
                // Points at a handler rather than a static file, with the id appended as a decimal
                // number. For example, iAppId 12 gives
                // "../Services/GpsTracking.ashx?proxy&appId=12&namespace=GpsTracking".
                Page.ClientScript.RegisterClientScriptInclude("GpsTracking", m_strServiceDir + "/GpsTracking.ashx?proxy&appId=" + iAppId + "&namespace=GpsTracking");
            }
        }
        #endregion

        #region GroupExist
        /// <summary>
        /// Consulta si existe 
        /// </summary>
        /// <param name="strGroupName">Nombre del grupo</param>
        /// <returns>true si el grupo existe</returns>
        private bool m_GroupExist(string strGroupName, int iAppId)
        {
            // Becomes true only if LoadByNameAndApplication returns without throwing. Any
            // exception is discarded and yields false, so every kind of lookup failure counts as
            // "group not found".
            bool berror = false;
            try
            {
                Privitix.Directory.Group g = new Privitix.Directory.Group();
                g.LoadByNameAndApplication(strGroupName, iAppId);
                berror = true;
            }
            catch(Exception ex)
            {                
            }

            return berror;
        }
        #endregion


        #region GetVersion
        /// <summary>
        /// Returns version number
        /// </summary>
        public string GetVersion()
        {
            // The try block replaces this initial value with a constant, and that constant is what
            // gets returned.
            string strRet = "0.0.0.0";
            try
            {
                strRet = "3.0.0.2583";
            }
            catch(Exception err)
            {
                m_logger.Error("Could not find version");
            }

            return strRet;
        }
        #endregion

        #region Locale
        #region LocaleHandler
        /// <summary>
        /// Gets the current Locale for the server
        /// </summary>
        public Privitix.Localization.Locale Locale
        {
            get
            {
                // Built once per page instance. Later reads return this locale even if a session
                // or application becomes available afterwards.
                if (m_locale == null)
                {
                    string p_strLocalePath = Privitix.Configuration.ServerConfiguration.LanguagesAbsolutePath;

                    // The factory overload depends on which contexts exist. Without an
                    // application, the session is ignored and only the path is passed. With an
                    // application but no session, the application is added. With both, the
                    // session's user is added too.
                    if (BuddyTrackerApp == null && PrivitixSession == null)
                    {
                        m_locale = Privitix.Localization.LocaleFactory.CreateLocale(p_strLocalePath);
                    }
                    else if (BuddyTrackerApp == null && PrivitixSession != null)
                    {
                        m_locale = Privitix.Localization.LocaleFactory.CreateLocale(p_strLocalePath);
                    }
                    else if (BuddyTrackerApp != null && PrivitixSession == null)
                    {
                        m_locale = Privitix.Localization.LocaleFactory.CreateLocale(BuddyTrackerApp, p_strLocalePath);
                    }
                    else
                    {
                        m_locale = Privitix.Localization.LocaleFactory.CreateLocale(BuddyTrackerApp, PrivitixSession.User, p_strLocalePath);
                    }
                }

                return m_locale;
            }
        }

        /// <summary>
        /// Gets the current Language module for the server
        /// </summary>
        public Privitix.Localization.Language.Module Lang
        {
            get
            {
                // The first read of Lang builds Locale.
                return Locale.Lang["BuddyTracker"];
            }
        }

        #endregion LocaleHandler

        #region PrivitixSession

        private Privitix.Directory.Session m_privitixSession = null;

        /// <summary>
        /// Returns the current session of the connected user or null if
        /// there is none
        /// </summary>
        protected Privitix.Directory.Session PrivitixSession
        {
            get
            {
                try
                {
                    // A session loads only when the PrivitixSessionID cookie holds a non-empty
                    // value that DecryptID maps to a positive id. A null result is not cached, so
                    // each read checks the cookie again.
                    if (m_privitixSession == null)
                    {
                        // Lookup the user
                        int sessionID = -1;

                        if (Request.Cookies["PrivitixSessionID"] != null)
                        {
                            if ((Request.Cookies["PrivitixSessionID"].Value != null) &&
                                (Request.Cookies["PrivitixSessionID"].Value != ""))
                            {
                                sessionID = Privitix.DAO.DAOBase.DecryptID(Request.Cookies["PrivitixSessionID"].Value);
                            }
                        }

                        if (sessionID > 0)
                        {
                            m_privitixSession = new Privitix.Directory.Session();
                            m_privitixSession.Load(sessionID);
                        }
                    }
                }
                catch (Privitix.Directory.SessionExpiredException see)
                {
                    // Clears the object created before Load threw, so a half-loaded session is not
                    // kept. Other exception types propagate to the caller.
                    m_privitixSession = null;
                }

                return m_privitixSession;
            }
        }

        #endregion PrivitixSession

        #region BT Session

        /// <summary>
        /// BuddyTracker Application
        /// </summary>
        private BuddyTrackerApplication m_btApp = null;

        /// <summary>
        /// Gets the current BT application, intended app
        /// </summary>
        protected BuddyTrackerApplication BuddyTrackerApp
        {
            get
            {
                try
                {
                    if (m_btApp == null)
                    {
                        // The default of -1 means no application until Page_Load parses a positive
                        // id. Any load exception also gives null, and because null is not cached,
                        // later reads try again.
                        if (m_iAppId > 0)
                        {
                            m_btApp = new BuddyTrackerApplication();
                            m_btApp.LoadByID(m_iAppId);
                        }
                    }
                }
                catch (Exception exc)
                {
                    m_btApp = null;
                }
                return m_btApp;
            }
        }
        #endregion
        #endregion
    }
}
