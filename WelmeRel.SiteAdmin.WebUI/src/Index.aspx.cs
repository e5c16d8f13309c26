/*
 * Runs the SiteAdmin setup wizard page. On first load it checks that the database is reachable,
 * then picks one of three routes: a full install path, a shorter upgrade path, or a plain login
 * for an installation already at the current server version. It shows the matching view in a
 * MultiView. The wizard's steps are kept in view state as an ordered list of InstallStep objects,
 * and the current step is the first one not marked Done. SetView derives both the sidebar and the
 * active view from that step. Each Next handler does its step's work, marks the step Done on
 * success and calls SetView to advance; a failure leaves the step undone, so the same view stays.
 * After the last step the hard-coded server version is recorded and the browser is redirected to
 * SiteAdmin.aspx.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using WelmeRel.WebControls;
using WelmeRel.SiteAdmin;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Client;

using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Install.DB;
using Privitix.Localization;
using Privitix.Nmea.Command;
using Privitix.Validation;
using Privitix.Web;
using NLog;

using WelmeRel.SiteAdmin.WebUI.Controls;


namespace WelmeRel.SiteAdmin.WebUI
{
	using SiteAdminApplication = WelmeRel.SiteAdminApplication.SiteAdminApplication;

	/// <summary>
	/// Setup page that SiteAdmin serves until the database holds the hard-coded server version. It
	/// is also the login page once that version is present.
	/// </summary>
	public class Index : SiteAdminPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Label LabelTab;

		protected System.Web.UI.WebControls.DataList DataListSideBar;
		protected System.Web.UI.WebControls.MultiView MultiViewSetup;
		protected System.Web.UI.WebControls.View ViewCurrentVersionInstalledLogIn;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderLoginControlCurrentVersionInstalled;
		protected System.Web.UI.WebControls.View ViewWelcome;
		protected System.Web.UI.WebControls.Panel PanelStep1;
		protected System.Web.UI.WebControls.Button WelcomeNext;
		protected System.Web.UI.WebControls.View ViewStartService;
		protected System.Web.UI.WebControls.Panel PanelStep2;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderServiceError;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderGateApplicationNotStartedError;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderAllDbPackagesNotInstalled;
		protected System.Web.UI.WebControls.Button ButtonStartServiceNext;
		protected System.Web.UI.WebControls.View ViewCreateAdmin;
		protected System.Web.UI.WebControls.Panel PanelStep3;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderCreateAdministator;
		protected WelmeRel.SiteAdmin.WebUI.Controls.ApplicationAdministratorControl CreateAdministrator;
		protected System.Web.UI.WebControls.Label LabelCreateAdminError;
		protected System.Web.UI.WebControls.Button ButtonCreateAdminNext;
		protected System.Web.UI.WebControls.View ViewLogin;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderLoginControlSetupWizard;
		protected System.Web.UI.WebControls.View ViewInstallDeployPackages;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderInstallDeployPackages;
		protected System.Web.UI.WebControls.Button ButtonInstallDeployPackagesNext;
		protected System.Web.UI.WebControls.View ViewFatalError;
		protected System.Web.UI.WebControls.Literal LiteralFatalError;
		protected System.Web.UI.WebControls.Label LabelCRYear;

        /// <summary>
        /// One static logger shared by every request to this page type.
        /// </summary>
        static private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region Init
        /// <summary>
        /// Does nothing on callbacks. If the database is offline, it shows the fatal error view and
        /// stops. A first request builds the install path and picks a view. A postback reuses the
        /// path and mode saved in view state, and only re-adds the dynamically loaded login control
        /// for the step that needs it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsCallback)
            {
                if (!InstallUtils.IsDatabaseOnline)
                {
                    MultiViewSetup.SetActiveView(ViewFatalError);
                    return;

                }
                else
                {
                    if (!this.IsPostBack)
                    {
                        try
                        {
                            // If this fails, the exception is kept in m_lastException, so
                            // ViewFatalError_Activate can show a reload message instead of the
                            // database error details.
                            DAOFactory.EnsureConnection();
                        }
                        catch (Exception exp)
                        {
                            m_lastException = exp;

                            m_nlog.Error("Could not init SiteAdmin Login");
                            m_nlog.ErrorException(exp.GetType().ToString(), exp);

                            MultiViewSetup.SetActiveView(ViewFatalError);
                            return;
                        }

                        LabelCRYear.Text = DateTime.Now.Year.ToString();

                        // Clears cached DAO objects before the install checks below, so those
                        // checks go to the database.
                        DAOCache.Clear();
                        // Without a server_version table the database counts as fresh, and the
                        // else branch builds the full install path.
                        bool bServerVersionTableExists = InstallUtils.TableExists("server_version");
                        if (bServerVersionTableExists)
                        {
                            // True when no module versions are recorded or cannot be read, or when
                            // the hard-coded version is not yet in server_version. An older
                            // installation therefore also goes through the wizard.
                            bool isVirgin = InstallUtils.IsVirgin || !InstallUtils.IsServerVersionInstalled(new ServerVersion("3.0.0.2583"));

                            if (isVirgin)
                            {
                                // If an admin user already exists, the upgrade path is used. It
                                // skips the Welcome and Create Admin User steps.
                                if (InstallUtils.HasAdminUser)
                                {
                                    CreateInstallPath("upgrade");
                                }
                                else
                                {
                                    CreateInstallPath("install");
                                }
                                // Adds the client context script only when the session cookie
                                // already belongs to the SiteAdmin application. An expired or
                                // missing session is ignored, so the wizard still renders.
                                SessionCookie sc = SessionCookie.Get(HttpContext.Current);
                                if (sc.ApplicationID == InstallUtils.GetSiteAdminApplication().ID)
                                {
                                    try
                                    {
                                        AddClientContextScript();
                                    }
                                    catch (Privitix.Directory.SessionExpiredException)
                                    {
                                    }
                                    catch (Privitix.Directory.SessionDoesNotExistException)
                                    {
                                    }
                                }

                                SetView();
                            }
                            else
                            {
                                // The database already holds the current version, so this shows
                                // the ordinary login view and no wizard steps.
                                MultiViewSetup.SetActiveView(ViewCurrentVersionInstalledLogIn);
                            }
                        }
                        else
                        {
                            CreateInstallPath("install");
                            SetView();
                        }
                    }
                    else
                    {
                        // On postback, Mode and InstallPath come back from view state, so the path
                        // is not rebuilt here.
                        bool bServerVersionTableExists = InstallUtils.TableExists("server_version");
                        if (bServerVersionTableExists)
                        {
							SessionCookie sc = SessionCookie.Get(HttpContext.Current);
							if (sc.ApplicationID == InstallUtils.GetSiteAdminApplication().ID)
                            {
                                try
                                {
                                    AddClientContextScript();
                                }
                                catch (Privitix.Directory.SessionExpiredException)
                                {
                                }
                                catch (Privitix.Directory.SessionDoesNotExistException)
                                {
                                }
                            }

                            // Repeats the same version test as the first-load branch, so a
                            // postback takes the same route.
                            bool isVirgin = InstallUtils.IsVirgin || !InstallUtils.IsServerVersionInstalled(new ServerVersion("3.0.0.2583"));
                            if (isVirgin)
                            {
                                // The login control is added in code, so it has to be created
                                // again on every postback before event handling. Otherwise its
                                // LogedIn event will not fire.
                                string step = GetStep().Name;
                                if (step == "Login")
                                {
                                    ViewLogin_Activate(this, null);
                                }
                                else if (step == "Create Admin User")
                                {
                                }
                            }
                            else
                            {
                                // Recreates the redirecting login control for an already-current
                                // installation on each postback, for the same reason.
                                ViewCurrentVersionInstalledLogin_Activate(this, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the mode and appends steps in wizard order. Upgrade adds 3 steps and install adds
        /// 5. Any other mode adds none, which leaves GetStep returning null. Steps are appended,
        /// not replaced, so this is called only on a first load. The step names must match the
        /// cases in GetView exactly.
        /// </summary>
        protected virtual void CreateInstallPath(string strMode)
        {
            this.Mode = strMode;
            if (strMode == "upgrade")
            {
                InstallPath.Add(new InstallStep("Start NMEA Service", false, false));
                InstallPath.Add(new InstallStep("Login", false, false));
                InstallPath.Add(new InstallStep("Install Plugins", false, false));
            }
            else if (strMode == "install")
            {
                InstallPath.Add(new InstallStep("Welcome", false, false));
                InstallPath.Add(new InstallStep("Start NMEA Service", false, false));
                InstallPath.Add(new InstallStep("Create Admin User", false, false));
                InstallPath.Add(new InstallStep("Login", false, false));
                InstallPath.Add(new InstallStep("Install Plugins", false, false));
            }
        }


        /// <summary>
        /// Created the first time it is read and kept in ViewState, so the list survives postbacks.
        /// Changing Done or Success on an item persists because the same list instance is
        /// serialized when the request ends.
        /// </summary>
        protected ArrayList InstallPath
        {
            get
            {
                if (this.ViewState["installpath"] == null)
                    this.ViewState["installpath"] = new ArrayList();

                return this.ViewState["installpath"] as ArrayList;
            }
        }

        /// <summary>
        /// Must be Serializable because InstallPath stores instances in view state. Done decides
        /// which step is current. Success records the outcome of the last attempt at that step.
        /// </summary>
        [Serializable]
        public class InstallStep
        {
            private string m_strName;
            private bool m_bDone;
            private bool m_bSuccess;
            public InstallStep(string strName, bool bDone, bool bSuccess)
            {
                m_strName = strName;
                m_bDone = bDone;
                m_bSuccess = bSuccess;
            }
            public string Name
            {
                get { return m_strName; }
                set { m_strName = value; }
            }
            public bool Done
            {
                get { return m_bDone; }
                set { m_bDone = value; }
            }
            public bool Success
            {
                get { return m_bSuccess; }
                set { m_bSuccess = value; }
            }
        }

        #endregion

        #region View management

        /// <summary>
        /// Sets the tab label from Mode; a null or unknown mode reads "Login". It rebinds the
        /// sidebar before switching views, so both reflect the same current step.
        /// </summary>
        public void SetView()
        {
            switch (Mode)
            {
                case "install": LabelTab.Text = "Install"; break;
                case "upgrade": LabelTab.Text = "Upgrade"; break;
                default: LabelTab.Text = "Login"; break;
            }
            BindSidebar();
            MultiViewSetup.SetActiveView(GetView());
        }

        /// <summary>
        /// Falls back to ViewLogin when every step is Done, the path is empty, or a step name
        /// matches no case.
        /// </summary>
        protected virtual View GetView()
        {
            View view = ViewLogin;
            InstallStep step = GetStep();

            if (step != null)
            {
                switch (step.Name)
                {
                    case "Login":
                        view = ViewLogin;
                        break;
                    case "Welcome":
                        view = ViewWelcome;
                        break;
                    case "Start NMEA Service":
                        view = ViewStartService;
                        break;
                    case "Create Admin User":
                        view = ViewCreateAdmin;
                        break;
                    case "Install Plugins":
                        view = ViewInstallDeployPackages;
                        break;
                }
            }

            return view;
        }

        /// <summary>
        /// Returns the first step not marked Done, or null when there is none. Example: in the
        /// install path with Welcome and Start NMEA Service done, it returns Create Admin User.
        /// </summary>
        protected virtual InstallStep GetStep()
        {
            InstallStep step = null;

            foreach (InstallStep tmpStep in InstallPath)
            {
                if (!tmpStep.Done)
                {
                    step = tmpStep;
                    break;
                }
            }

            return step;
        }
        #endregion

		#region Sidebar
		/// <summary>
		/// Highlights the current step in the sidebar. InstallStep does not override Equals, so
		/// IndexOf finds the same object by reference. Example: in the upgrade path with Start NMEA
		/// Service done, the index is 1 (Login). When everything is done the index is -1, which
		/// selects nothing.
		/// </summary>
		protected virtual void BindSidebar()
		{
			int selectedIndex = -1;
			InstallStep step = GetStep();
			if (step != null)
			{
				selectedIndex = InstallPath.IndexOf(step);
			}
			DataListSideBar.SelectedIndex = selectedIndex;
			DataListSideBar.DataSource = InstallPath;
			DataListSideBar.DataBind();
		}
		#endregion

        #region Locale
        /// <summary>
        /// Built lazily once per request, because the backing field is not kept in view state. A
        /// database with no module versions gets the English language file under
        /// ~/Resources/Languages with the invariant culture. Otherwise the locale comes from the
        /// configured languages path.
        /// </summary>
        protected virtual Locale Locale
        {
            get
            {
                if (m_Locale == null)
                {
                    // if tables don't exist, just use English
                    if (InstallUtils.IsVirgin)
                    {
                        string strLangBasePath = Server.MapPath("~/Resources/Languages");
                        m_Locale = new Locale(new LanguageFile().LoadResource(Path.Combine(strLangBasePath, "English.lang")), new MeasurementTable(), new Privitix.Localization.TimeZone(), CultureInfo.InvariantCulture);

                    }
                    else
                    {
                        m_Locale = LocaleFactory.CreateLocale(ServerConfiguration.LanguagesAbsolutePath);
                    }
                }
                return m_Locale;
            }
        }
        #endregion

        private Locale m_Locale = null;

        /// <summary>
        /// Either "install" or "upgrade" once CreateInstallPath has run; null on the plain login
        /// route.
        /// </summary>
        protected string Mode
        {
            get { return ViewState["mode"] as string; }
            set { ViewState["mode"] = value; }
        }

        /// <summary>
        /// Set only when EnsureConnection fails on a first load. It lives for one request, since it
        /// is not saved in view state.
        /// </summary>
        private Exception m_lastException = null;

        #region Wizard Events
        protected void ViewWelcome_Activate(object sender, System.EventArgs e)
        {
            m_nlog.Info("Activate Welcome Step");
        }

        protected void ViewStartService_Activate(object sender, System.EventArgs e)
        {
            m_nlog.Info("Activate StartServiceStep");
        }


        /// <summary>
        /// Loads the package install user control under a fixed ID. It also registers, once per
        /// page type, a client function that returns the Next button's client ID. If loading fails,
        /// the error is logged and the Next button is enabled, so the wizard can still be finished.
        /// </summary>
        protected void ViewInstallDeployPackages_Activate(object sender, System.EventArgs e)
        {
            m_nlog.Info("Activate InstallDeployPackagesStep");

            try
            {
                // load and add control   
                PlaceHolderInstallDeployPackages.Controls.Clear();
                string controlToLoad = "~/SiteAdmin/Controls/InstallDeployPackages.ascx";
                InstallDeployPackages ctrl = this.LoadControl(controlToLoad) as InstallDeployPackages;
                ctrl.ID = "InstallDeployPackages1";

                PlaceHolderInstallDeployPackages.Controls.Add(ctrl);

                string getButtonInstallDeployPackageNextIDMethodName = "getButtonInstallDeployPackageNextID";
                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.GetType(), getButtonInstallDeployPackageNextIDMethodName))
                {
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), getButtonInstallDeployPackageNextIDMethodName, "function " + getButtonInstallDeployPackageNextIDMethodName + "(){return '" + ButtonInstallDeployPackagesNext.ClientID + "';}", true);
                }

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Error while loading and adding InstallDeployPackages control to page: {0}", ex.Message);

                ButtonInstallDeployPackagesNext.Enabled = true;
            }
        }

        /// <summary>
        /// Final step: records the hard-coded version and resets settings and DAO caches, so
        /// SiteAdmin.aspx sees the new state. Install mode adds a query string to the redirect.
        /// Passing false to Redirect lets the current request finish instead of aborting the
        /// thread.
        /// </summary>
        protected void ButtonInstallDeployPackagesNext_Click(object sender, EventArgs e)
        {
            InstallUtils.UpdateInstalledVersion();
            SettingsManager.ResetAllCaches();
            DAOCache.Clear();

            string strQuery = Mode == "install" ? "?page=0:1&q=new" : string.Empty;
            Response.Redirect("SiteAdmin.aspx" + strQuery, false);
        }

        /// <summary>
        /// Initializes the markup-declared administrator control with null. Any failure is logged
        /// and rethrown, so the page request fails.
        /// </summary>
        protected void ViewCreateAdmin_Activate(object sender, System.EventArgs e)
        {
            m_nlog.Info("Activate CreateAdminStep");

            try
            {
                CreateAdministrator.InitControl(null);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Error while loading and adding ApplicationAdministratorControl control to page: {0}", ex.Message);

                throw ex;
            }
        }

        /// <summary>
        /// Loads the login control with every redirect and the licence and expiry checks turned
        /// off, so the user stays on this page. Progress comes only from LoginControl_LoggedIn,
        /// which is attached to the LogedIn event. The fixed ID lets posted values reach the
        /// recreated control.
        /// </summary>
        protected void ViewLogin_Activate(object sender, EventArgs e)
        {
            m_nlog.Info("Activate Login Step");

			try
			{
				// load and add control   
				PlaceHolderLoginControlSetupWizard.Controls.Clear();
				string controlToLoad = "~/WebControls/LoginControl.ascx";
				LoginControl ctrl = this.LoadControl(controlToLoad) as LoginControl;
				ctrl.ID = "LoginControlSetupWizard";

				ctrl.ApplicationId = InstallUtils.GetSiteAdminApplication().ID;
				ctrl.RedirectIfLogedIn = false;
				ctrl.RedirectIfNotLogedIn = false;
				ctrl.RedirectIfMobile = false;
				ctrl.SetCheckLicence(false);
				ctrl.SetCheckExpired(false);
				ctrl.Lang = this.Locale.Lang["GenericComponents"];

				ctrl.LogedIn += new LoginControlEventHandler(this.LoginControl_LoggedIn);

				PlaceHolderLoginControlSetupWizard.Controls.Add(ctrl);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);

				m_nlog.Error("Error while loading and adding LoginControl control to page: {0}", ex.Message);

				throw ex;
			}
        }

        /// <summary>
        /// For an installation already at the current version. The login control here redirects: a
        /// successful login goes to SiteAdmin.aspx, and users outside the application go to
        /// ../AppGateway.aspx. The application ID is not added to the query string.
        /// </summary>
        protected void ViewCurrentVersionInstalledLogin_Activate(object sender, EventArgs e)
        {
            m_nlog.Info("Current version is installed. Activate Login to SiteAdmin.aspx.");
            LabelTab.Text = "Login";

            try
            {
                // load and add control   
                PlaceHolderLoginControlCurrentVersionInstalled.Controls.Clear();
                string controlToLoad = "~/WebControls/LoginControl.ascx";
                LoginControl ctrl = this.LoadControl(controlToLoad) as LoginControl;
                ctrl.ID = "LoginControlCurrentVersionInstalled";

                ctrl.ApplicationId = InstallUtils.GetSiteAdminApplication().ID;
                ctrl.RedirectIfLogedIn = true;
                ctrl.RedirectIfNotLogedIn = true;
                ctrl.RedirectIfMobile = false;
                ctrl.RedirectNotInAppURL = "../AppGateway.aspx";
                ctrl.PostLoginURL = "SiteAdmin.aspx";
                ctrl.AppendAppIDQueryString = false;
                ctrl.SetCheckLicence(false);
                ctrl.SetCheckExpired(false);
                ctrl.Lang = this.Locale.Lang["GenericComponents"];

                PlaceHolderLoginControlCurrentVersionInstalled.Controls.Add(ctrl);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Error while loading and adding LoginControl control to page: {0}", ex.Message);

                throw ex;
            }
        }

        /// <summary>
        /// When the database is offline, it opens a fresh connection to capture the real error. It
        /// shows that error's message chain, with MSSQL errors getting a help-forum link added.
        /// When the database is online, a generic reload message appears only if EnsureConnection
        /// failed in this request.
        /// </summary>
        protected void ViewFatalError_Activate(object sender, System.EventArgs e)
        {
            m_nlog.Info("Activate FatalErrorStep");
            if (!InstallUtils.IsDatabaseOnline)
            {
                string strMsg = string.Empty;
                Exception exp = InstallUtils.GetDatabaseError();
                if (exp != null)
                {
                    strMsg = exp.Message;
                    exp = exp.InnerException;
                    // Appends each inner exception's message on a new line, then turns the line
                    // breaks into HTML breaks. Example: outer "A" with inner "B" becomes "A<br
                    // />B".
                    while (exp != null)
                    {
                        strMsg += System.Environment.NewLine + exp.Message;
                        exp = exp.InnerException;
                    }
                    strMsg = strMsg.Replace(System.Environment.NewLine, "<br />");
                    if (DAOFactory.DatabaseType == "MSSQL")
                    {
                        strMsg += "<br /><br />See the <a href=\"http://forum.example/topic.asp?TOPIC_ID=11226\" target=\"_blank\">help forum</a> for more information.";
                    }
                }
                else
                {
                    strMsg = "Unknown Database connection error.";
                }
                LiteralFatalError.Text = strMsg;
            }
            else
            {
                if (m_lastException != null)
                {
                    LiteralFatalError.Text = "Could not connect to database. Please reload the page to try again.";
                }
            }
        }


        /// <summary>
        /// Clears the current session cookie, then marks Welcome done and successful and moves to
        /// the next view.
        /// </summary>
        protected void ButtonWelcomeNext_Click(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;
            SessionCookie.Get(context).Clear();

            InstallStep step = GetStep();
            step.Done = true;
            step.Success = true;

            this.SetView();
        }

        /// <summary>
        /// Checks that the service is running and starts it if needed. It then waits for the gate
        /// application and requires that no database packages are still pending. Each failure shows
        /// exactly one of the three error placeholders and leaves the step undone. An exception is
        /// only logged; SetView is skipped, so the current view stays.
        /// </summary>
        protected void ButtonStartServiceNext_Click(object sender, EventArgs e)
        {
            try
            {
                DAOCache.Clear();
                InstallStep step = GetStep();
                
                m_nlog.Info("Using SysMon to check if Privitix NMEA Service is running");
                bool solution = IsServiceRunning();

                if (!solution)
                {
                    m_nlog.Info("Using SysMon to start Privitix NMEA Service");
                    // Attempted only when the running check returned false.
                    solution = StartService(30000);
                }

                // Check result
                if (!solution)
                {
                    m_nlog.Info("Privitix NMEA Service was not started. It may need to be manually started.");
                    PlaceHolderServiceError.Visible = true;
                    PlaceHolderGateApplicationNotStartedError.Visible = false;
                    PlaceHolderAllDbPackagesNotInstalled.Visible = false;

                    step.Success = false;
                }
                else
                {
                    // Besides this first check there are up to 12 retries, each after a 5 second
                    // sleep on the request thread, so up to 60 seconds in all. Example: if the
                    // third retry succeeds, the request has slept 15 seconds.
                    bool started = CheckGateApplicationStarted();

                    //
                    // retry a few times since it can take a while before the gate application is started anf we didn't have to start the NMEA Service service
                    //
                    int tries = 12;
                    int tryInterval = 5 * 1000;
                    for (int i = 0; i < tries; i++)
                    {
                        if (!started)
                        {
                            System.Threading.Thread.Sleep(tryInterval);
                            started = CheckGateApplicationStarted();
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (!started)
                    {
                        m_nlog.Info("Gate application was not started after retrying. Please run Setup wizard again later.");

                        PlaceHolderServiceError.Visible = false;
                        PlaceHolderGateApplicationNotStartedError.Visible = true;
                        PlaceHolderAllDbPackagesNotInstalled.Visible = false;

                        step.Success = false;
                    }
                    else
                    {
                        // Packages that are still available at this point mean the database schema
                        // is not complete, which is treated as a failure of this step.
                        Package[] availablePackages = InstallUtils.DatabaseSetup.GetAvailablePackages();

                        if (availablePackages.Length > 0)
                        {
                            string strAvailablePackageNames = "";
                            foreach (Package p in availablePackages)
                            {
                                strAvailablePackageNames += (p.Name + ", "); 
                            }
                            // Removes the trailing separator. Example: "a, b, " becomes "a, b".
                            strAvailablePackageNames = strAvailablePackageNames.TrimEnd(',', ' ');

                            m_nlog.Error("Gate application was started but there are still database packages available for installation. The following packages are available for installation: {0}", strAvailablePackageNames);

                            PlaceHolderServiceError.Visible = false;
                            PlaceHolderGateApplicationNotStartedError.Visible = false;
                            PlaceHolderAllDbPackagesNotInstalled.Visible = true;

                            step.Success = false;
                        }
                        else
                        {
                            m_nlog.Info("Gate application was started and all database packages installed");

                            step.Success = true;
                            step.Done = true;
                        }
                    }
                }

                SetView();
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);

                m_nlog.Error("Could not start NMEA Service and the gate application. Message: {0}", exp.Message);
            }
        }



        /// <summary>
        /// Validates the administrator control first; with errors, the step stays undone and the
        /// view does not change. Otherwise, in one transaction, it loads the SiteAdmin application,
        /// requires exactly one new user, saves that user if it is new, and adds it as
        /// administrator. Any exception puts its message in LabelCreateAdminError and leaves the
        /// step undone.
        /// </summary>
        protected void ButtonCreateAdminNext_Click(object sender, EventArgs e)
        {
            // make sure there are no old selections
            LabelCreateAdminError.Text = string.Empty;

            InstallStep step = GetStep();

            Validator va = new Validator();
            List<ValidationError> errors = new List<ValidationError>(va.Validate(CreateAdministrator));

            if (errors.Count > 0)
            {
                step.Success = false;
            }
            else
            {
                try
                {
                    using (AutoTransaction at = new AutoTransaction())
                    {
                        SiteAdminApplication app = new SiteAdminApplication();
                        app.Load();

                        List<GateUser> users = CreateAdministrator.CollectNewUsers();

                        if (users.Count != 1)
                        {
                            throw new Exception("Must create 1 (one) administrator");
                        }

                        GateUser user = users[0];

                        if (user.IsNew)
                        {
                            user.Update();
                            // Runs when the transaction finishes, and acts only if it succeeded.
                            // It then pushes the new user to the server and clears the
                            // authentication cache. Errors here are only logged, so they do not
                            // affect the committed result.
                            TransactionDoneHelper.OnTransactionDone(delegate(Transaction trans, bool success)
                            {
								if(success)
								{
									try
									{
										PushUpdatedUserCmdBuilder pushCmdBuilder = new PushUpdatedUserCmdBuilder(user.ID);
										WelmeRelClientTrust.Execute(pushCmdBuilder);

										WelmeRelClientTrust.Execute(new Cache(new AuthenticationManager(), Privitix.Nmea.Command.ICacheAction.Clear, (string)null));
									}
									catch(Exception ex)
									{
										m_nlog.ErrorException(ex.GetType().ToString(), ex);
									}
								}
                            });
                        }


                        app.AddAdministrator(user);

                        // Commit comes before the step is marked done. An exception before this
                        // point leaves the transaction uncommitted and the step still current.
                        at.Commit();

                        step.Success = true;
                        step.Done = true;

                        SetView();
                    }
                }
                catch (Exception exp)
                {
                    LabelCreateAdminError.Text = exp.Message;
                }
            }

        }

        /// <summary>
        /// Called by the wizard's login control. It adds the client context script if the session
        /// now belongs to SiteAdmin, then marks Login done without setting Success and moves to the
        /// next step.
        /// </summary>
        protected void LoginControl_LoggedIn(object sender, EventArgs e)
        {
            SiteAdminApplication app = new SiteAdminApplication();
            app.Load();

            SessionCookie sc = SessionCookie.Get(HttpContext.Current);
			if (sc.ApplicationID == app.ID)
            {
                AddClientContextScript();
            }

            InstallStep step = GetStep();
            step.Done = true;

            SetView();
        }
 
        #endregion

        #region Helper methods
        /// <summary>
        /// Opens a TCP command connection to the service address and NMEA port as the system user,
        /// and asks for the gate application status. It returns true only when IsStarted is exactly
        /// "1". Socket errors are expected while the gate is not yet listening. Gate errors are
        /// logged, and any other exception reaches the caller.
        /// </summary>
        private bool CheckGateApplicationStarted()
        {
            m_nlog.Info("Checking if gate application is started");

            bool started = false;
            GateApplicationStatusCmdBuilder cmdBuilder = new GateApplicationStatusCmdBuilder();

            try
            {
				WelmeRelClientCmd cmd = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                cmd.Connect(Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD);
                GenericCmd cmdRsp = cmd.CmdToServer(cmdBuilder);

                string isStarted = cmdRsp.GetValue("IsStarted");
                if (isStarted.Equals("1"))
                {
                    started = true;
                }
            }
            catch (System.Net.Sockets.SocketException exp)
            {
                string tmp = exp.Message; // to make Nant build go ok, because of NoWarn="" for some reason doesn't work
                m_nlog.Info("Got socket exception, this usually indicates that the NMEA service gate application is not yet started");

            }
            catch (GateNoResponseException exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                m_nlog.Error("Exception when sending GateApplicationStatusCmd to server");
            }
            catch (GateCommandException exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                m_nlog.Error("Exception when sending GateApplicationStatusCmd to server");
            }

            return started;
        }
        #endregion


        #region SiteAdminPage

        /// <summary>
        /// Overrides the base navigation with no action, so navigation requests are ignored on this
        /// page.
        /// </summary>
        public override void NavigateTo(int iTabInx, int iPageInx, NameValueCollection args)
        {
        }

        #endregion
    }
}
