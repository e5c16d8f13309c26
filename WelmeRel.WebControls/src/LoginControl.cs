/*
 * Renders a login form and runs the whole sign-in flow for the application named by ApplicationId.
 * Page_Load first tries credentials posted in form fields or the query string, may then send
 * mobile browsers to the mobile site, and on the first load reads the session cookie to forward a
 * signed-in user or send an unknown one to a configured page. Login authenticates through
 * AuthenticationManager, checks expiry and application type, stores the session in SessionCookie,
 * raises LogedIn and redirects; errors become localized text in LabelError. When
 * CheckPasswordExpired finds an outdated password, the reset panel replaces the login panel, and
 * btnSetPassword_Click changes the password and logs in again.
 */
using static Privitix.Localization.Language;
using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Activity;
using Privitix.License;
using Privitix.Web;
using NLog;

namespace WelmeRel.WebControls
{
	/// <summary>
	/// Control for logging on to all types of applications created with Fox tools. This is a userControl 
	/// that should be placed on a login page. If the logging was sucessfull the user is redirected to the 
	/// location dictated by the variable PostLoginURL, if not an error message is displayed. 
	/// If RedirectIfLogedIn = true. Then redirect to PostLoginURL is set and the user is already logged in then the 
	/// user is redirected to the PostLogin location directly.
	/// </summary>
	public partial class LoginControl : UserControl
	{
		///<summary>  
		/// Occurs when when a user has logged in and the event is not cancelled. 
		///</summary>
		public event LoginControlEventHandler LogedIn;
		

		/// <summary>
		/// Backs PostLoginURL. In Login, a null value means a successful login stays on this page.
		/// </summary>
		private string m_strHomeURL;
		private string m_strPasswRecovURL;
		private string m_strNotInAppURL;
		private string m_strNotLogedInURL;
		/// <summary>
		/// Language module used for every Lang.Server lookup in this control; it can be replaced
		/// through Lang.
		/// </summary>
		private Privitix.Localization.Language.Module m_langControlLanguage = new Privitix.Localization.Language.Module();
		/// <summary>
		/// Backs RedirectIfLogedIn. It is off by default, so the cookie is read only when a page
		/// turns it on or a not-logged-in URL is configured.
		/// </summary>
		private bool m_bCheckCookie = false;
		private bool m_bRedirectIfNotLogedIn = true;
		/// <summary>
		/// Read only by m_AppendApplicationID; the password-recovery link in Page_Load appends
		/// appid regardless of this value.
		/// </summary>
		private bool m_bAppendAppIDQueryString = true;
		/// <summary>
		/// Backs RedirectIfMobile, which the query value redirect=0 overrides.
		/// </summary>
		private bool m_bRedirectIdMobile = true;
		/// <summary>
		/// One authentication manager per control instance, used by both Page_Load and Login.
		/// </summary>
		private AuthenticationManager m_AuthManager = new AuthenticationManager();
		/// <summary>
		/// Set while Login retries itself after a SessionExpiredException, so a second expiry is
		/// reported instead of retried again.
		/// </summary>
		private bool m_bRetryingLogin = false;

        protected void Page_Load(Object sender, EventArgs e)
        {
            try
            {                
                // The visibility of PlaceHolderLogin is kept in view state, so it is only reset on
                // the first request; the password-expiry flow may hide it later.
                if (!IsPostBack)
                {
                    PlaceHolderLogin.Visible = true;
                }

                // Check QueryString for error name. If active error exist return error string. 
                string strErrorQueryString = Request.QueryString["error"];
                // The error value is a language key, such as the one the AuthenticationException
                // handler in Login puts into the referring page's query string, and it is shown
                // translated.
                if (!String.IsNullOrEmpty(strErrorQueryString))
                {
                    LabelError.Text = Lang.Server[strErrorQueryString];
                }

                // Posted form fields take precedence over query-string credentials. Form fields
                // only need to be present, even if empty, while query values must be non-empty.
                // Either way, expiry checking is switched off before Login runs, and that setting
                // then persists in view state.
                if( Request.Form["inUsername"] != null && Request.Form["inPassword"] != null) 
                    // use the header to login - all kind of auth is checked in that direction
                {
                    String inUsername = Request.Form["inUsername"];
                    String inPassword = Request.Form["inPassword"];
                    this.CheckExpired = false;
                    this.Login(inUsername, inPassword);
                }
                else if (!String.IsNullOrEmpty(Request.QueryString["username"]) &&
                            !String.IsNullOrEmpty(Request.QueryString["password"]))
                // use the querystring to login - all kind of auth is checked in that direction
                {
                    String inUsername = Request.QueryString["username"];
                    String inPassword = Request.QueryString["password"];
                    this.CheckExpired = false;
                    this.Login(inUsername, inPassword);
                }

                // Runs after any login attempt above. Response.Redirect with a single argument
                // ends the request by raising a ThreadAbortException, which the last handlers of
                // this method let pass without logging.
                if( this.RedirectIfMobile && m_IsMobileBrowser() && m_IsMobileEnabled() )
                {
                    Response.Redirect("~/m/");
                }
                else
                {
                    m_logger.Debug("Enter login control page_load");
                    if (Request.QueryString["appid"] != null)
                    {
                        // A non-numeric appid throws here; the outer catch-all logs it and the
                        // rest of the page setup is skipped.
                        int appId = Int32.Parse( Request.QueryString["appid"] );
                        m_logger.Info("AppId Found in QueryString = {0}", appId );
                        ApplicationId = appId;
                    }

                    m_SetTexts();
                    if (!IsPostBack)
                    {
                        // Check if there is a valid stored session id in the cookie.
                        bool bRedirects = false;
                        try
                        {
                            // The cookie is read only when the result can lead somewhere:
                            // forwarding a signed-in user, or sending an unknown one to
                            // RedirectNotLogedInURL.
                            if (RedirectIfLogedIn || 
                                (!String.IsNullOrEmpty(RedirectNotLogedInURL) && RedirectIfNotLogedIn)
                                )
                            {
                                int sessionID = 0;
                                try
                                {
                                    // A missing or unreadable cookie leaves sessionID at 0, which
                                    // is treated as not logged in.
                                    sessionID = SessionCookie.Get(this.Context).SessionID;
                                }
                                catch
                                {
                                }

                                // Both a stored session and a known application are required.
                                // ApplicationId is -1 unless set, so without an appid no cookie
                                // login happens.
                                if (sessionID > 0 && ApplicationId > 0)
                                {
                                    try
                                    {
                                        m_logger.Debug("Loading Session = {0}", sessionID);
                                        Session ses =
                                            m_AuthManager.Authenticate(sessionID, 
                                                                       Request.UserHostAddress,
                                                                       ApplicationId);

                                        // The application of the restored session is written back
                                        // into the cookie.
                                        SessionCookie.Get(this.Context).ApplicationID = ses.Application.ID;
                                        m_logger.Info("Session = {0} Loaded", sessionID);
                                        // With expiry checking on and an expired application, the
                                        // stored session is dropped by clearing the cookie.
                                        if (this.CheckExpired && ses.Application.IsExpired)
                                        {
                                            if (ses.Application.IsExpired)
                                            {
                                                m_logger.Info("Application = {0}, is expired since = {1}", ses.Application,
                                                              ses.Application.Expire);
                                            }

                                            SessionCookie.Get(this.Context).Clear();
                                        }
                                        else
                                        {
                                            bRedirects = true;
                                        }

                                        // The password age is checked last and decides the
                                        // outcome: an outdated password shows the reset panel
                                        // instead of forwarding the user.
                                        if (!CheckPasswordExpired())
                                        {
                                            bRedirects = true;
                                        }
                                        else
                                        {
                                            bRedirects = false;
                                            PlaceHolderPasswordReset.Visible = true;
                                            PlaceHolderLogin.Visible = false;
                                        }

                                    }
                                    catch (SessionExpiredException )
                                    {
                                    }
                                }
                            } 
                            
                            if (bRedirects)
                            {
                                m_logger.Info("User already logged in Redirecting to = {0}", m_strHomeURL);
                                // Passing false lets the page finish instead of aborting the
                                // request, so the setup code below still runs.
                                Response.Redirect( m_AppendApplicationID(m_strHomeURL) , false );
                            }
                            else if (!String.IsNullOrEmpty(RedirectNotLogedInURL) && RedirectIfNotLogedIn)
                            {
                                // Comparing with the current app-relative path stops the page from
                                // redirecting to itself when it is the configured not-logged-in
                                // page.
                                if (Request.AppRelativeCurrentExecutionFilePath != RedirectNotLogedInURL)
                                {
                                    m_logger.Debug("RedirectNotLogedIn defined, Redirecting user to= {0}",
                                        RedirectNotLogedInURL);
                                    Response.Redirect(RedirectNotLogedInURL , false);
                                }
                                else
                                {
                                    m_logger.Warn("Can't redirect the already logged in user to this page again.");
                                }
                            }
                        }
                            // Exceptions from InvalidSessionID is handled here.
                        catch (AuthenticationException authEx)
                        {
                            // A session that is valid only for another application is dropped
                            // quietly by clearing the cookie, and the login form is shown. Other
                            // authentication errors are logged and their key is shown.
                            if (authEx.LanguageKey == AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTINAPP)
                            {
                                SessionCookie.Get(this.Context).Clear();
                            }
                            else
                            {
                                m_logger.ErrorException("Exception in login control Page_Load", authEx);
                                m_WriteMessage(Lang.Server[authEx.LanguageKey]);
                            }
                        }
                        catch (DirectoryException directoryEx)
                        {
                            m_logger.ErrorException("Exception in login control Page_Load", directoryEx);
                            m_WriteMessage(Lang.Server[directoryEx.LanguageKey]);
                        }
                            // Catch all other errors.
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("Exception in login control Page_Load", ex);
                            // The exception message is used as the language key.
                            m_WriteMessage(Lang.Server[ex.Message]);
                        }
                    }

                    // Without a recovery URL the link is hidden. Otherwise the link opens the URL
                    // through the page's popSmall script, with the application id appended.
                    if( PasswordRecoveryLinkURL == null )
                    {
                        this.PlaceHolderPassword.Visible = false;
                    }
                    else
                    {
                        // Example: with ApplicationId 7, "Recover.aspx" becomes
                        // "Recover.aspx?appid=7" and "Recover.aspx?x=1" becomes
                        // "Recover.aspx?x=1&appid=7".
                        string sep = "?appid=";
                        if( PasswordRecoveryLinkURL.Contains( "?" ) )
                            sep = "&appid=";
                        aPassw.Attributes.Add( "onclick", string.Format( "popSmall('{0}')", PasswordRecoveryLinkURL + sep + ApplicationId ) );
                     }

                    string passwText = TextBoxPassword.Text;
                    // A password box does not render its text, so the value is set as an
                    // attribute: the word "password" when the box is empty, otherwise the text
                    // already entered.
                    TextBoxPassword.Attributes.Add("value", (passwText == string.Empty) ? "password" : passwText);
                }
            }
            catch (DatabaseException txEx)
            {
                // Any of these three kinds of database failure sends the browser to the SiteAdmin
                // index page.
                m_logger.ErrorException("Database error in login control, redirecting to SiteAdmin", txEx);
                Response.Redirect("~/SiteAdmin/Index.aspx");
            }
            catch (DataException dataEx)
            {
                m_logger.ErrorException("Database error in login control, redirecting to SiteAdmin", dataEx);
                Response.Redirect("~/SiteAdmin/Index.aspx");
            }
            catch (OdbcException odbcEx)
            {
                m_logger.ErrorException("Database error in login control, redirecting to SiteAdmin", odbcEx);
                Response.Redirect("~/SiteAdmin/Index.aspx");
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other error is only logged, and the page keeps whatever was built so far.
                m_logger.ErrorException("Error in login control", ex);
            }
        }

        /// <summary>
        /// Gets or sets the application id for this login. 
        /// </summary>
        /// <remarks>Not needed for CustomerCenter with only one application</remarks>
        public int ApplicationId
        {
            get
            {
                // A value of -1 means no application, and callers test for > 0. The value lives in
                // view state, so one taken from the query string survives postbacks.
                int appId = -1;
                
                if (ViewState["appid"] != null)
                {
                    appId = Int32.Parse(ViewState["appid"].ToString());
                }
                
                m_logger.Trace("Exit appId = {0}", appId);
                return appId;
            }
            set
            {
                m_logger.Trace("Enter value = {0}", value);
                ViewState["appid"] = value;
            }
        }

        /// <summary>
        /// When set to a value that is not Undefined. Then the login procedure will fail if the login is for another type of application.
        /// </summary>
        public ApplicationType ApplicationType
        {
            get
            {
                // Defaults to Undefined, which makes Login skip the application-type check.
                return (ApplicationType)((ViewState["appType"] != null) ? (int)ViewState["appType"] : (int)ApplicationType.Undefined);
            }
            set
            {
                ViewState["appType"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the URL to which the user should be redirected if successfully logging in. 
        /// </summary>
        public string PostLoginURL
        {
            get { return m_strHomeURL; }
            set { m_strHomeURL = value; }
        }

        /// <summary>
        /// If this is set to true, the user will not even been shown the login screen if the client already has a valid cookie. Instead the user is redirected forward to the application, see also 'Redirect'.
        /// </summary>
        public bool RedirectIfLogedIn
        {
            get { return m_bCheckCookie; }
            set { m_bCheckCookie = value; }
        }

        /// <summary>
        /// Gets or setsa a boolean value that determines if the login control will redirect the request if the browser is a mobile browser.
        /// Default is true which means that the login will be redirected to the Mobile URL if the client is a mobile browser.
        /// </summary>
        public bool RedirectIfMobile
        {
            get
            {
                string strRedirect = Request.QueryString["redirect"];
                // Example: redirect=0 in the query returns false whatever the property was set to;
                // any other value falls back to the stored setting, which is true by default.
                if(!String.IsNullOrEmpty(strRedirect) && 
                    0 == strRedirect.Trim().CompareTo("0"))
                {
                    return false;
                }
                else
                {
                    return m_bRedirectIdMobile;
                }
            }
            set { m_bRedirectIdMobile = value; }
        }

        /// <summary>
        /// Gets or sets the boolean value that indicates if the login control should redirect 
        /// the browser to another page if the client is not logged in.
        /// Default is true. If this property is true and RedirectNotLogedInURL is not configured
        /// this property does nothing.
        /// </summary>
        /// <see cref="RedirectNotLogedInURL"/>
        public bool RedirectIfNotLogedIn
        {
            get { return m_bRedirectIfNotLogedIn; }
            set { m_bRedirectIfNotLogedIn = value; }
        }

        /// <summary>
        /// Gets or sets the password recovery link URL. Relative or absolute path to the file that handles password recovery.
        /// </summary>
        public string PasswordRecoveryLinkURL
        {
            get { return m_strPasswRecovURL; }
            set { m_strPasswRecovURL = value; }
        }

        /// <summary>
        /// Gets or sets the URL to which the user is redirected if the username and password is a valid but not for this application. 
        /// If the user never logs in to another application the user will get an error if this is not set.
        /// </summary>
        public string RedirectNotInAppURL
        {
            get { return m_strNotInAppURL; }
            set { m_strNotInAppURL = value; }
        }

        /// <summary>
        /// Gets or sets whether the application id is appended as a query string to the URL the user is redirected to.
        /// Default is true.
        /// </summary>
        public bool AppendAppIDQueryString
        {
            get { return m_bAppendAppIDQueryString; }
            set { m_bAppendAppIDQueryString = value; }
        }

        /// <summary>
        /// Gets or sets the URL to which the request should be redirected if the client is not logged in already and ShouldRedirectNotLogedInUsers is set to true.
        /// If this isn't set and the user is not logged in already the QuickTrack login page will be shown instead.
        /// </summary>
        public string RedirectNotLogedInURL
        {
            get 
            {
                // if not set check if the web.config has key RedirectNotLogedInURL defined 
                if (String.IsNullOrEmpty(m_strNotLogedInURL))
                {
                    // When nothing was set, the web.config appSettings key of the same name is
                    // read and kept in the field, so later reads skip the lookup.
                    if (ConfigurationManager.AppSettings["RedirectNotLogedInURL"] != null)
                    {
                        m_strNotLogedInURL = ConfigurationManager.AppSettings["RedirectNotLogedInURL"];
                    }
                }
                return m_strNotLogedInURL; 
            }
            set { m_strNotLogedInURL = value; }
        }

        /// <summary>
        /// Gets or sets the language module that this control uses.
        /// </summary>
        public Privitix.Localization.Language.Module Lang
        {
            get { return m_langControlLanguage; }
            set { m_langControlLanguage = value; }
        }

        /// <summary>
        /// Sets wether this control checks for licences at login. Not secure. This is just to display a nice message.
        /// </summary>
        public bool CheckLicense
        {
            get
            {
                // True unless turned off through SetCheckLicence; the value is kept in view state
                // so it holds across postbacks.
                bool bReturn = true;
                if (ViewState["CheckLicense"] != null)
                {
                    bReturn = (bool)ViewState["CheckLicense"];
                }
                return bReturn;
            }
            internal set { ViewState["CheckLicense"] = value; }
        }

        /// <summary>
        /// Check if the login control should check if the accoutn has expired.
        /// </summary>
        public bool CheckExpired
        {
            get
            {
                // True unless turned off. Page_Load turns it off for form and query-string logins,
                // and view state then keeps it off for this control.
                bool bReturn = true;
                if (ViewState["CheckExpired"] != null)
                {
                    bReturn = (bool)ViewState["CheckExpired"];
                }
                return bReturn;
            }
            internal set { ViewState["CheckExpired"] = value; }
        }

        /// <summary>
        /// Method used by customers who have there own login form 
        /// </summary>
        /// <param name="strUsername">username</param>
        /// <param name="strPassword">password</param>
        public void Login(string strUsername, string strPassword)
        {
            m_logger.Trace("Enter");
            try
            {
                // The previous error is cleared first, so only the outcome of this attempt is
                // shown.
                LabelError.Text = string.Empty;
                LicenseManager clsLicensemanager = new LicenseManager();
                // When the trial has run out without a license and license checking is on, only
                // the license reminder is shown and no authentication is attempted.
                if (clsLicensemanager.TrailExpieredAndNoLicense && CheckLicense)
                {
                    m_ShowLicenceExpired();
                }
                else
                {
                    m_logger.Info("Logging in User = {0} From Source = {1}", strUsername, Request.UserHostAddress);
                    Session ses = null;
                    // With a known application the credentials are checked against it; without one
                    // (ApplicationId -1) they are checked globally.
                    if (ApplicationId > 0)
                    {
                        
                        try
                        {
                            ses = m_AuthManager.Authenticate(strUsername, strPassword, Request.UserHostAddress, ApplicationId);
                            // The login is recorded as Mobile when the referring page's path
                            // contains "/m/", and as Desktop otherwise.
                            new Privitix.Directory.Activity.ActivityManager().Register(
                                HttpContext.Current.Request.UrlReferrer != null && HttpContext.Current.Request.UrlReferrer.AbsolutePath.Contains("/m/") ? InterfaceType.Mobile : InterfaceType.Desktop,
                                ActivityOptions.Login,
                                ses);
                        }
                        // This users's password and username is valid but in another application.
                        // if redirectfield not set then error.
                        catch (AuthenticationException authEx)
                        {
                            if (authEx.LanguageKey == AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTINAPP)
                            {
                                // The credentials are valid only in another application. With
                                // RedirectNotInAppURL set, a global session is created, stored in
                                // the cookie and the user is redirected. Because of the false
                                // argument the request continues, so processing goes on below with
                                // that session.
                                if (RedirectNotInAppURL != null)
                                {
                                    ses = m_AuthManager.Authenticate(strUsername, strPassword, Request.UserHostAddress);
                                    SessionCookie.Get(this.Context).SessionID = ses.ID;
                                    Response.Redirect(RedirectNotInAppURL, false);
                                }
                                else
                                {
                                    // Without a redirect target the attempt stops here with a
                                    // message.
                                    LabelError.Text = Lang.Server["LOGINCONTROL_ERROR_USERNAMETOOTHERAPP"];
                                    return;
                                }
                            }
                            else
                            {
                                // Every other authentication failure goes to the outer handler.
                                throw authEx;
                            }
                        }
                    }
                    else
                    {
                        ses = m_AuthManager.Authenticate(strUsername, strPassword, Request.UserHostAddress);
                    }

                    // A session without an application skips the expiry check and the type check.
                    if (CheckExpired && ses.Application != null && ses.Application.IsExpired)
                    {
                        throw new PrivitixApplicationException(string.Format("Application has expired. Expire = {0}", ses.Application.Expire),
                                                              PrivitixApplicationException.
                                                                  PredefinedLangKeys.
                                                                  EX_PRIVITIXAPPLICATIONEXCEPTION_EXPIRED);
                    }

                    // Example: with ApplicationType set to SiteAdmin, a session whose BOType is
                    // the VehicleTracker class is rejected with NOTSUPPORTEDAPPTYPE. The outer
                    // AuthenticationException handler then either redirects back with the
                    // invalid-credentials key or shows this key.
                    if (this.ApplicationType != ApplicationType.Undefined && ses.Application != null)
                    {
                        switch (this.ApplicationType)
                        {
                            case ApplicationType.BuddyTracker:
                                if (ses.Application.BOType !=
                                    "WelmeRel.BuddyTracker.BuddyTrackerApplication")
                                    throw new AuthenticationException("Wrong application type. Can not login to " + ses.Application.BOType + " from this page",
                                        AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTSUPPORTEDAPPTYPE);
                                break;
                            case ApplicationType.VehicleTracker:
                                if (ses.Application.BOType !=
                                    "WelmeRel.VehicleTracker.VehicleTrackerApplication")
                                    throw new AuthenticationException("Wrong application type. Can not login to " + ses.Application.BOType + " from this page",
                                        AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTSUPPORTEDAPPTYPE);
                                break;
                            case ApplicationType.SiteAdmin:
                                if (ses.Application.BOType !=
                                    "WelmeRel.SiteAdminApplication.SiteAdminApplication")
                                    throw new AuthenticationException("Wrong application type. Can not login to " + ses.Application.BOType + " from this page",
                                        AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTSUPPORTEDAPPTYPE);
                                break;
                            case ApplicationType.SignUp:
                                if (ses.Application.BOType !=
                                    "WelmeRel.SignUp.Application.SignUpApplication")
                                    throw new AuthenticationException("Wrong application type. Can not login to " + ses.Application.BOType + " from this page",
                                        AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTSUPPORTEDAPPTYPE);
                                break;
                            default:
                                break;
                        }
                    }

                    // The cookie receives the session before LogedIn is raised, so handlers see a
                    // signed-in request. If a handler sets Cancel, this code closes the session
                    // and clears the cookie again.
                    SessionCookie.Get(this.Context).SessionID = ses.ID;
                    if (ses.Application != null)
                    {
                        SessionCookie.Get(this.Context).ApplicationID = ses.Application.ID;
                        m_logger.Info("Login OK User = {0} SessionId = {1}", ses.User, ses.ID);
                        if (LogedIn != null)
                        {
                            LoginEventArgs eventArgs = new LoginEventArgs( ses );
                            LogedIn(this, eventArgs);

                            if (eventArgs.Cancel)
                            {
                                ses.Close();
                                SessionCookie.Get(this.Context).Clear();
                                return;
                            }
                        }

                        // An outdated password takes priority over PostLoginURL: the reset panel
                        // replaces the login form and no redirect happens.
                        if (CheckPasswordExpired())
                        {
                            PlaceHolderPasswordReset.Visible = true;
                            PlaceHolderLogin.Visible = false;
                        }
                        else if (m_strHomeURL != null)
                        {
                            m_logger.Info("Redirect user to = {0}", m_strHomeURL );
                            Response.Redirect( m_AppendApplicationID( m_strHomeURL ), false );
                        }
                    }
                    else
                    {
                        // A session with no application goes to RedirectNotInAppURL when that is
                        // set, and otherwise stays on the page.
                        if (RedirectNotInAppURL != null)
                        {
                            Response.Redirect(RedirectNotInAppURL, false);
                        }
                    }

                    // Still reached after the redirects above, because they do not end the
                    // request. The Cancel return and the missing-redirect return skip it.
                    ses.Signal( "Login" );
                }
            }
                // Invalid username and password for this application.
            catch (AuthenticationException authEx)
            {
                // When the request came from another page, the user is sent back there with error
                // set to the invalid-username-or-password key, which Page_Load then shows;
                // existing query values are kept, and this redirect ends the request. Otherwise
                // the exception's own key is shown here.
                if (Request.UrlReferrer != null && Request.Url != Request.UrlReferrer)
                {
                    UriBuilder uri =  new UriBuilder(Request.UrlReferrer.AbsoluteUri);
                    System.Collections.Specialized.NameValueCollection querystring = System.Web.HttpUtility.ParseQueryString(uri.Query);
                    querystring[ "error" ] = AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_INVALIDUSERNAMEORPASSWORD;
                    uri.Query = querystring.ToString();
                    Response.Redirect( uri.ToString() );
                }
                else
                {
                    m_logger.InfoException("Exception during login", authEx);
                    LabelError.Text = Lang.Server[authEx.LanguageKey];
                }
            }
            catch (SessionDoesNotExistException sessEx)
            {
                m_logger.WarnException("Exception during login", sessEx);
                LabelError.Text = Lang.Server["LOGINCONTROL_ERROR_FAITALLOGINERROR"];
            }
            catch (LicenseException licEx)
            {
                m_logger.ErrorException("Exception during login", licEx);
                LabelError.Text = Lang.Server["LOGINCONTROL_ERROR_LICENSEERROR"] + " \n Details: " + licEx.Message;
            }
            catch (SessionExpiredException sessExpEx)
            {
                // The first expiry triggers one recursive retry of the same login. The flag makes
                // a nested expiry show the fatal-error text, and finally clears it for the next
                // call.
                if (!m_bRetryingLogin)
                {
                    m_bRetryingLogin = true;
                    try
                    {
                        Login(strUsername, strPassword);
                    }
                    finally
                    {
                        m_bRetryingLogin = false;
                    }
                }
                else
                {
                    m_logger.WarnException("Exception during login", sessExpEx);
                    LabelError.Text = Lang.Server["LOGINCONTROL_ERROR_FAITALLOGINERROR"];
                }
            }
            catch (PrivitixApplicationException applicationEx)
            {
                // An expired application is logged only as a warning, and other keyed errors are
                // logged as errors. Without a key, the message itself is used for the lookup.
                if (applicationEx.LanguageKey == PrivitixApplicationException.PredefinedLangKeys.EX_PRIVITIXAPPLICATIONEXCEPTION_EXPIRED)
                {
                    m_logger.Warn("Application has expired");
                    LabelError.Text = Lang.Server[applicationEx.LanguageKey];
                }
                else if (applicationEx.LanguageKey != null)
                {
                    m_logger.ErrorException("Exception during login", applicationEx);
                    LabelError.Text = Lang.Server[applicationEx.LanguageKey];
                }
                else
                {
                    m_logger.ErrorException("Exception during login", applicationEx);
                    LabelError.Text = Lang.Server[applicationEx.Message];
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Exception during login", ex);
                // For unexpected errors, the message is looked up as a language key.
                LabelError.Text = Lang.Server[ex.Message];
            }
            m_logger.Trace("Exit");
        }

        /// <summary>
        /// Returns true, and puts the session ID into hfSessionID for the reset form, when the
        /// application sets PasswordExpireDays above 0 and the user's password is older than that.
        /// Requests referred from SiteAdmin.aspx, and requests without a current session, get
        /// false.
        /// </summary>
        protected virtual bool CheckPasswordExpired()
        {
            if (System.Web.HttpContext.Current.Request.UrlReferrer != null &&
                System.Web.HttpContext.Current.Request.UrlReferrer.LocalPath.EndsWith("SiteAdmin.aspx")) return false;

            Session voCurrentSession = null;
            if( !Privitix.Directory.Session.TryGetCurrentSession(out voCurrentSession) )
                return false;

            if (voCurrentSession.Application != null && voCurrentSession.Application.PasswordExpireDays > 0)
            {
                // Example: with a limit of 90, a password set 91.5 days ago gives true, while one
                // set exactly 90 days ago gives false. A user with no recorded set date is stamped
                // with the current UTC time and saved instead, so the period starts counting from
                // this check.
                if (voCurrentSession.User.PasswordSetDate > DateTime.MinValue &&
                    (DateTime.UtcNow - voCurrentSession.User.PasswordSetDate).TotalDays > voCurrentSession.Application.PasswordExpireDays)
                { // need reset Password
                    this.hfSessionID.Value = voCurrentSession.ID.ToString(); 
                    return true;
                }
                else if( voCurrentSession.User.PasswordSetDate == DateTime.MinValue )
                {
                    // correct and update this user
                    voCurrentSession.User.PasswordSetDate = DateTime.UtcNow;
                    voCurrentSession.User.Update();
                }
            }

            return false;
        }

        /// <summary>
        /// Handles the reset form. The session ID kept in hfSessionID is authenticated again to
        /// restore the current session; then the old password is verified and the new one checked
        /// before it is saved and used to log in again through Login, which redirects as usual.
        /// </summary>
        protected virtual void btnSetPassword_Click(object sender, EventArgs e)
        {
            try
            {
                AuthenticationManager voManager = new AuthenticationManager();
                voManager.Authenticate(Int32.Parse(this.hfSessionID.Value), string.Empty, 0); // only check sessionID

                User voTempUser = new User();
                if (Privitix.Directory.Session.CurrentSession.User.Credentials.CheckPassword(this.tbOldPassword.Text.Trim()))
                {
                    // All comparisons use trimmed text. The checks run in order: the new password
                    // differs from the old, both new entries match, and the new one is 3 to 32
                    // characters long, so "ab" fails and a 32-character password passes.
                    if (this.tbOldPassword.Text.Trim() == this.tbNewPassword1.Text.Trim())
                    {
                        this.LabelPasswordResetError.Text = Lang.Server["Old password cannot be same as new password"];
                    }
                    else if (this.tbNewPassword1.Text.Trim() != this.tbNewPassword2.Text.Trim())
                    {
                        this.LabelPasswordResetError.Text = Lang.Server["New password did not match"];
                    }
                    else if (this.tbNewPassword1.Text.Trim().Length < 3 ||
                             this.tbNewPassword1.Text.Trim().Length > 32 )
                    {
                        this.LabelPasswordResetError.Text = Lang.Server["Invalid password. Must be between 3 and 32 characteer long"];
                    } 
                    else
                    {
                        // The trimmed new password is saved, and the same trimmed value is passed
                        // to Login.
                        Privitix.Directory.Session.CurrentSession.User.Password = this.tbNewPassword1.Text.Trim();
                        Privitix.Directory.Session.CurrentSession.User.Update();
                        this.Login(Privitix.Directory.Session.CurrentSession.User.Username, this.tbNewPassword1.Text.Trim());
                    }
                }
                else
                {
                    this.LabelPasswordResetError.Text = Lang.Server["Old password did not match"];
                }
            }
            catch (SessionExpiredException sEx)
            {
                // If the stored session has expired or no longer exists, the reset panel is
                // swapped back for the login form and the message is shown there.
                this.LabelError.Text = sEx.Message;
                this.PlaceHolderPasswordReset.Visible = false;
                this.PlaceHolderLogin.Visible = true;
            }
            catch (SessionDoesNotExistException seEx)
            {
                this.LabelError.Text = seEx.Message;
                this.PlaceHolderPasswordReset.Visible = false;
                this.PlaceHolderLogin.Visible = true;
            }
            catch(Exception ex)
            {
                // Any other failure, such as an empty or unparsable hfSessionID, keeps the reset
                // panel and shows the message.
                this.LabelPasswordResetError.Text = ex.Message;
            }

        }

        protected virtual void SetPasswordResetView()
        { // virtual to let childreen override this behavior 
        }

        #region public set-functions to be used by Custom Control inherit from this class
        ///<summary> 
        /// LoginControlBase.SetCheckLicence() Set wether this control checks for licences at login. Not secure. This is just to display a nice message. 
        ///</summary>
        public void SetCheckLicence(bool bCheck)
        {
            // The setter of CheckLicense is internal, so this public method is how code outside
            // this assembly changes it.
            CheckLicense = bCheck;
        }

        ///<summary> 
        /// LoginControlBase.SetCheckExpired() Check if the login control should check if the accoutn has expired. 
        ///</summary>
        public void SetCheckExpired(bool bCheck)
        {
            // Same role for CheckExpired, whose setter is also internal.
            CheckExpired = bCheck;
        }
        #endregion


    #region Private functions ================================================
    private bool m_IsMobileEnabled()
    {
        // True only when the "Mobile" deploy package reports the Installed status.
        return WelmeRel.Deploy.InstallStatus.Installed == new WelmeRel.Deploy.DeployPackageManager().GetDeployPackageStatus("Mobile", "com.WelmeRel");
    }

    private bool m_IsMobileBrowser()
    {
        // A user agent containing "Mobile" or "Blackberry", in any case, counts as a mobile
        // browser; a missing user agent does not.
        return !String.IsNullOrEmpty(Context.Request.UserAgent) &&
               (Context.Request.UserAgent.IndexOf("Mobile", StringComparison.InvariantCultureIgnoreCase) > -1 ||
                Context.Request.UserAgent.IndexOf("Blackberry", StringComparison.InvariantCultureIgnoreCase) > -1);
    }

    private void m_SetTexts()
    {
        // The username box is prefilled with localized hint text only on the first load, so a
        // posted username is not overwritten. The button caption is set on every request.
        if (!IsPostBack)
        {
            TextBoxUsername.Text = Lang.Server["LOGINCONTROL_TEXTBOX_USERNAME"];
        }

        btnLogin.Text = Lang.Server["LOGINCONTROL_BUTTON_LOGINTEXT"];
    }

    private void m_ShowLicenceExpired()
    {
        PlaceHolderLicensereminder.Visible = true;
    }

    private void m_WriteMessage(string message)
    {
        LabelError.Text = message;
    }

    private string m_AppendApplicationID(string strURL)
    {
        // Example: with ApplicationId 12, "Home.aspx" becomes "Home.aspx?appid=12" and
        // "Home.aspx?tab=2" becomes "Home.aspx?tab=2&appid=12". With no application set, -1 is
        // appended.
        if (!m_bAppendAppIDQueryString) return strURL;
        string strRedirectURL = strURL;
        if (strRedirectURL.Contains("?"))
            strRedirectURL += "&appid=" + ApplicationId;
        else
            strRedirectURL += "?appid=" + ApplicationId;

        return strRedirectURL;
    }

    private static bool m_IsInApplication(Privitix.Directory.Application app, int iUserID)
    {
        // Returns false when the application is null or when its membership check throws.
        bool bIsInConfig = false;
        try
        {
            if(app != null)
            {
                bIsInConfig = app.IsInApplication(iUserID);
            }
        }
        catch
        {
        }

        return bIsInConfig;
    }
    #endregion

    #region Controll events XXX ==============================================
    protected void ImageButtonLogin_Click(Object sender, EventArgs e)
    {
        // Sends the typed username and password straight to Login; CheckExpired keeps whatever
        // value view state holds.
        Login(TextBoxUsername.Text, TextBoxPassword.Text);
    }
    #endregion

    /// <summary>
    /// One logger shared by every instance of the control.
    /// </summary>
    private static Logger m_logger = LogManager.GetCurrentClassLogger();
	}
}
