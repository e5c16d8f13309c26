/*
 * Drives a Windows Forms setup wizard that installs, upgrades or removes a web application
 * together with its Windows services, IIS virtual directories, database connection and
 * configuration files. The constructor builds the wizard and reads the bundled version. Start
 * checks the machine, wires the welcome page and runs the wizard; the welcome page's handlers pick
 * a mode from the registry entry and call SetupPages to append the pages for that mode. Earlier
 * pages fill instance fields such as the install target, virtual directory, map path and the two
 * loaded configuration objects, which later pages read, while long file and service work runs on
 * background threads that update pages through Control.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// One instance lives for the whole run. Every page handler is a closure over this object's
    /// fields and over locals of Start or SetupPages, so values chosen on one page stay visible to
    /// handlers that run on later pages.
    /// </summary>
    public class WelmeRelServerSetup
    {
        #region Constructors
        /// <summary>
        /// Visual styles and the text rendering default are set before the wizard form is created,
        /// because SetCompatibleTextRenderingDefault throws once any window exists in the
        /// application. The bundled version is then read from the product folder next to the
        /// installer.
        /// </summary>
        public WelmeRelServerSetup()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            installWizard = new WizardSheet();

            // When no version information comes back, version stays null. The welcome page then
            // compares an installed version against null, and Version.CompareTo(null) returns 1,
            // so any existing entry selects the Uninstall mode.
            Privitix.Diagnostics.SystemInfo.PrivitixAppInfo? dllInfo = Privitix.Diagnostics.DllInfo.GetWelmeRelServerDllVersion(strProductDirectory);
            if (dllInfo.HasValue)
                version = dllInfo.Value.Version;
        }
        #endregion Constructors
        #region Static Methods

        /// <summary>
        /// Returns false only when FilterMissingWindowsFeatures returns null. With an empty list it
        /// returns true at once. Otherwise it tries every absent feature and returns true whether
        /// or not each one succeeded, since failed names only go into a local list. The callers in
        /// this class discard the result and probe IIS again themselves.
        /// </summary>
        public static bool CheckAndInstallWindowsFeatures()
        {
            string[] missingFeatures = Prerequirements.FilterMissingWindowsFeatures();
            if (missingFeatures == null) return false;

            if (missingFeatures.Length == 0)
            {
                m_logger.Info("No missing Windows Features need to be installed. skipping");
                return true;
            }

            using (NonModalMessageBox nmmb = new NonModalMessageBox("Installing required Windows IIS Features.."))
            {
                System.Collections.Generic.List<string> failedFeatures = new List<string>();
                m_logger.Info("Starting installing required Windows Features");
                // The bar runs from 1 to the feature count plus one and steps once per feature.
                // With three features it starts at 1, has maximum 4 and reaches 4 after the third
                // PerformStep, so it is full exactly when the loop ends.
                nmmb.progressBar.Minimum = 1; nmmb.progressBar.Value = 1; nmmb.progressBar.Step = 1; nmmb.progressBar.Maximum = (missingFeatures.Length + 1);
                nmmb.Show();

                // Features are enabled one at a time on the calling thread. A failure is noted and
                // the bar still steps, so later features are still tried. Leaving the using block
                // disposes the progress dialog.
                foreach (string strFeature in missingFeatures)
                {
                    if (!Privitix.Diagnostics.SystemInfo.EnableWindowsComponent(strFeature))
                    {
                        failedFeatures.Add(strFeature);
                    }
                    nmmb.progressBar.PerformStep();
                }
            }
            return true;
        }

        #endregion Static Methods
        #region WelmeRelServerSetup Methods

        /// <summary>
        /// Runs the pre-wizard checks in a fixed order, and each can end setup before the wizard
        /// shows: a second running installer, a Windows major version of 5 or lower, no
        /// administrator rights, and a .NET runtime that fails the 4.6 check. Only when these pass
        /// are the welcome handlers wired and Application.Run entered, which blocks until the
        /// wizard form closes.
        /// </summary>
        public void Start()
        {
            // A second copy of the installer gets only a message box and returns before any
            // logging or wizard work, so two installers never work on the registry entry, services
            // or target folders together.
            if(Privitix.Diagnostics.Sys.IsThisAppAlreadyRunning())
            {
                MessageBox.Show("You are already running an instance of the WelmeRel Server installer!", "WelmeRel Server Setup");
                return;
            }


            // The installer version, admin state, operating system details and every detected .NET
            // version are logged before any decision is made, so the log of a failed run shows the
            // environment the checks saw.
            m_logger.Info("WelmeRel Server Installer v: {0}", Privitix.Diagnostics.SystemInfo.GetWelmeRelServerInstallerVersion());
            bool bIsAdmin = Privitix.Diagnostics.Sys.IsAdmin();

            m_logger.Info("User is Admin = {0}", bIsAdmin);
            m_logger.Info("Windows: {0}, Version: {1}, Edition: {2}, 64-bit?: {3}",
                new object[] { CSharp411.OSInfo.Name,
                               CSharp411.OSInfo.VersionString,
                               CSharp411.OSInfo.Edition,
                               Privitix.Diagnostics.SystemInfo.Is64BitSystem()
                });


            foreach (Privitix.Diagnostics.SystemInfo.DotNetVersion dnv in Privitix.Diagnostics.SystemInfo.GetDotNetVersions())
                m_logger.Info(".NET v {0} installed", dnv.Version);


            // A major version of 5 or below stops setup; 6 and above continue. For major 5 the
            // user gets only the message, and because the wizard is never run, Start simply
            // returns after it.
            if (CSharp411.OSInfo.Version.Major <= 5)
            {
                m_logger.Error("Windows version not supported. Aborting install..");
                MessageBox.Show("Unfortunately your Windows version is not supported by WelmeRel Server. Please upgrade to at least Windows 7 or Windows 2008 Server", "WelmeRel Server Setup");
            }
            else
            {

                // Create the wizard and pages

                WelcomePage welcomePage = new WelcomePage();

                // Without administrator rights the wizard is closed before Application.Run and
                // Start returns. The help page opens only when the error dialog comes back OK.
                if (!bIsAdmin)
                {
                    m_logger.Error("User is not admin");
                    if (welcomePage.ShowErrorDialog("You need to have Administrator rights to install WelmeRel Server") == DialogResult.OK)
                        Prerequirements.ShowHelpFile("AdministratorRights.html");
                    welcomePage.StepDone = false;
                    welcomePage.GetWizard().Close();
                    return;
                }

                //check .NET is supported
                if (!Privitix.Diagnostics.SystemInfo.IsNET46Compatible())
                {
                    // When the .NET check fails and the user confirms the dialog with OK, the help
                    // page opens and Start returns without running the wizard.
                    m_logger.Info(".NET 4.6 needs to be installed.");
                    if (welcomePage.ShowErrorDialog("Please install .NET 4.6 or later and then restart the installer") == DialogResult.OK)
                    {
                        Prerequirements.ShowHelpFile("DotNet4.html");
                        return;
                    }
                }

                WelcomeStep welcomeStep = new WelcomeStep();

                // The welcome page is the first page, index 0. SetupPages later appends pages
                // after it, which is why the database setup placeholder lands at index 2 in
                // Install mode.
                installWizard.Pages.Add(welcomePage);

                // Each activation clears every page and adds back only the welcome page. Returning
                // here from a later page therefore drops what SetupPages appended. The next
                // PreNext rebuilds the list for whatever mode is then chosen, so handlers from an
                // earlier pass do not stay on the pages shown.
                welcomePage.SetActive += new System.ComponentModel.CancelEventHandler(
                    delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                {
                        installWizard.ClearPages();
                        installWizard.AddPage(welcomePage);
                        m_logger.Info("Welcome page Activated");

                        if (version != null)
                        {
                            welcomePage.LabelVersion = "v4.0";
                        }
                        // The mode follows the cached registry entry. An installed version equal
                        // to or above the bundled one selects Uninstall, a lower one selects
                        // Upgrade, and no entry selects Install. For example, installed 2.0
                        // against bundled 2.1 gives CompareTo below 0 and so Upgrade, while 2.1
                        // against 2.1 gives 0 and so Uninstall.
                        if (InstalledPrivitixAppInfo != null)
                        {
                            if (InstalledPrivitixAppInfo.Value.Version.CompareTo(version) >= 0)
                            {
                                this.WizardMode = WizardMode.Uninstall;
                                welcomePage.ActivePanel = ActivePanelMode.Uninstall;
                            }
                            else if (InstalledPrivitixAppInfo.Value.Version.CompareTo(version) < 0)
                            {
                                this.WizardMode = WizardMode.Upgrade;
                                welcomePage.ActivePanel = ActivePanelMode.UninstallAndUpgrade;
                            }
                        }
                        else
                        {
                            this.WizardMode = WizardMode.Install;
                            welcomePage.ActivePanel = ActivePanelMode.InstallNew;
                        }

                        // bIsAdmin is always true by this point, because a non-admin run returned
                        // before the wizard started. Next is therefore enabled here unless the
                        // path check below disables it again.
                        welcomePage.GetWizard().EnableButton(WizardButtons.Next, bIsAdmin);

                        string strInstallerPath = Application.StartupPath;
                         
                        // Only a fresh install checks the length of the installer's own folder. A
                        // startup path of 51 characters opens the help page and leaves Next
                        // disabled; 50 or fewer passes.
                        if (this.WizardMode == WizardMode.Install && strInstallerPath.Length > 50)
                        {
                            Prerequirements.ShowHelpFile("WizardPathTooLong.html");
                            welcomePage.GetWizard().EnableButton(WizardButtons.Next, false);
                        }
                });

                welcomePage.WizardPreNext += new EventHandler(
                    delegate(object sender, EventArgs e)
                    {
                        // The mode chosen on the welcome page's panel overrides the one computed
                        // on activation, and SetupPages then appends the pages for that mode. This
                        // has to run before the wizard moves on, because the next page does not
                        // exist until SetupPages adds it.
                        this.WizardMode = welcomePage.WizardType;
                        SetupPages();
                        welcomePage.GetWizard().SideStepVisible = true;
                    });

                // Loads the configuration objects that later pages fill in. Uninstall needs none.
                // Upgrade merges the old installation's files over the templates, and Install
                // loads the templates. The database page later writes into m_wcConfig and
                // m_serviceConfig, and the completion page saves them.
                welcomePage.WizardNext += new WizardPageEventHandler(
                    delegate(object sender, WizardPageEventArgs wizArg)
                    {
                        m_logger.Info("WelcomePage Next click");
                        if (welcomePage.WizardType == WizardMode.Uninstall)
                        {
                        }
                        else if (welcomePage.WizardType == WizardMode.Upgrade)
                        {
                            m_logger.Info("Loading config templates");
                            
                            if (InstalledPrivitixAppInfo != null)
                            {
                                // Upgrade requires the registry entry. When the entry is absent,
                                // or loading fails, the handler throws; in the failure case the
                                // original exception is logged first.
                                m_logger.Info("Try to load old config files for Upgrade. Path: {0}", InstalledPrivitixAppInfo.Value.InstallPath);

                                try
                                {
                                    m_loadConfigFiles(InstalledPrivitixAppInfo.Value.InstallPath);
                                }
                                catch (Exception ex1)
                                {
                                    m_logger.ErrorException(ex1.Message, ex1);
                                    throw new Exception("Could not load config files from old installation");
                                }
                            }
                            else
                            {
                                m_logger.Error("Could not find old installation");
                                throw new Exception("Could not find old installation");
                            }

                            m_logger.Info("Config templates loaded");
                        }
                        else if (welcomePage.WizardType == WizardMode.Install)
                        {
                            

                            try
                            {
                                m_logger.Info("Loading config templates");
                                // For a fresh install the templates come from the product folder
                                // beside the installer. m_loadConfigFiles merges old files in only
                                // when an installed entry exists.
                                m_loadConfigFiles(strProductDirectory);
                                m_logger.Info("Config templates loaded");
                            }
                            catch (Exception)
                            {
                                // A load failure keeps the user on the welcome page: the error is
                                // shown, Next is disabled and the move is cancelled, so no later
                                // page runs without loaded configuration objects.
                                welcomePage.ShowErrorDialog("Could not load config file. (Make sure you're not running the installer from withing the .zip or from a path with security settings (shared drive?)");
                                welcomePage.StepDone = false;
                                welcomePage.GetWizard().EnableButton(WizardButtons.Next, false);
                                wizArg.Cancel = true;

                            }
                            m_logger.Info("Welcome Step done = {0}", true);
                        }

                        welcomePage.StepDone = true;

                    });

                welcomePage.WizardCancel += new System.ComponentModel.CancelEventHandler(
                    delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                    {
                        m_logger.Info("Welcome Page Cancel");
                    });

                // show the welcome page of the Wizard
                System.Windows.Forms.Application.Run(installWizard);
            }
            }

        /// <summary>
        /// Appends the pages for the current WizardMode after the welcome page and wires their
        /// handlers. Uninstall gets one uninstall page. Install gets database selection, a database
        /// setup placeholder, path setup, file install and completion, in that order, and Upgrade
        /// gets the last three. Pages are created fresh on each call because the welcome page
        /// clears the list on activation. Their handlers share state through this object's fields.
        /// </summary>
        public void SetupPages()
        {
            if (WizardMode == WizardMode.Uninstall)
            {
                // Declare the wizard and wizard pages
                UninstallPage uninstallPage = new UninstallPage();
                // isUninstaller is the single InstallStep whose events feed the uninstall page.
                // Every removal call below goes through it, so its progress events reach this
                // page.
                InstallStep isUninstaller = new InstallStep();

                installWizard.Pages.Add(uninstallPage);
                uninstallPage.SetActive += new System.ComponentModel.CancelEventHandler(
                    delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                    {
                        // Nothing runs when no registry entry exists, because every removal path
                        // below is built from the installed entry's paths and metabase path.
                        if (InstalledPrivitixAppInfo != null)
                        {
                            // All status marks are cleared and Finish and Back are disabled before
                            // the worker starts. The page therefore cannot be left while removal
                            // runs, and Finish comes back only in the worker's finally block.
                            uninstallPage.StepDone = false;
                            uninstallPage.GetWizard().EnableButton(WizardButtons.Finish, false);
                            uninstallPage.GetWizard().EnableButton(WizardButtons.Back, false);
                            uninstallPage.CheckIISDirs = false;
                            uninstallPage.CheckMonitorService = false;
                            uninstallPage.CheckNMEAService = false;
                            uninstallPage.CheckStoppingMonitorService = false;
                            uninstallPage.CheckStoppingNMEAService = false;
                            uninstallPage.CheckRemoveFiles = false;
                            uninstallPage.labelDoneVisibility = false;

                            // The bar's maximum is the number of files in the installed IIS and
                            // service folders; the bar starts full and runs in reverse. With 120
                            // and 30 files it starts at 150, steps once per deleted file, and is
                            // set to 0 after both folders are removed.
                            uninstallPage.ProgressbarRemoveMaximum = Privitix.IO.FS.CountFiles(System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "IIS")) + Privitix.IO.FS.CountFiles(System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "Privitix NMEA Service"));
                            uninstallPage.ProgressbarRemoveValue = uninstallPage.ProgressbarRemoveMaximum;
                            uninstallPage.ProgressbarRemoveReverse = true;
                            
                            // RemoveFiles raises FileDeleted on the worker thread. Control.Invoke
                            // runs the update on the page's thread and blocks the worker until it
                            // completes, so the labels change in deletion order.
                            isUninstaller.FileDeleted += new FileOperationEventHandler(
                            delegate(object sender2, FileOperationEventArgs e)
                            {
                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.LabelFileName = e.Src; uninstallPage.ProgressbarRemovePerformStep(); });
                            });
                            // Service events are split by service: the NMEA service drives its own
                            // marks, and every other service drives the monitor marks.
                            isUninstaller.ServiceUninstalling += new ServiceInstallerEventHandler(
                               delegate(object sender2, ServiceInstalingEventArgs e)
                               {
                                   if (e.Service == PrivitixServices.PrivitixNMEA)
                                       uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CurrentNMEAService = true; });
                                   else
                                       uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CurrentMonitorService = true; });
                               });
                            
                            isUninstaller.ServiceUninstalled += new ServiceInstallerEventHandler(
                                delegate(object sender2, ServiceInstalingEventArgs e)
                                {
                                    if (e.Service == PrivitixServices.PrivitixNMEA)
                                    {
                                        uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CheckNMEAService = e.ExitStatus; uninstallPage.CurrentNMEAService = false; });
                                    }
                                    else
                                    {
                                        uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CheckMonitorService = e.ExitStatus; uninstallPage.CurrentMonitorService = false; });

                                    }
                                });
                            // Stop results become check marks. ExitStatus true ticks the matching
                            // stopping box, and false leaves it clear.
                            isUninstaller.ServiceStopped += new ServiceInstallerEventHandler(
                                delegate(object sender2, ServiceInstalingEventArgs e)
                                {
                                    if (e.Service == PrivitixServices.PrivitixNMEA)
                                        uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CheckStoppingNMEAService = e.ExitStatus; });
                                    else
                                        uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CheckStoppingMonitorService = e.ExitStatus; });

                                });

                            // The worker thread below sets the wizard's controls through Invoke,
                            // on the window's thread. Cross-thread checks are switched off; the
                            // finally block switches them back on whatever happens.
                            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
                            
                            // The worker removes everything in a fixed order: Add/Remove Programs
                            // entry; stopping the NMEA, monitor and IIS Express services;
                            // uninstalling services; virtual directories and app pool; the IIS and
                            // service folders; the registry key; the Start Menu folder. Each step
                            // sits in its own try, so a failure is logged and the later steps
                            // still run.
                            new System.Threading.Thread(new System.Threading.ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // bStatus holds the result of each registry deletion only
                                        // for logging; no later step depends on it.
                                        bool bStatus = false;

                                        try
                                        {
                                            m_logger.Info("Try to remove AddRemoveProgramSlot");
                                            // INSTALL_REGISTRY_KEY names the Add/Remove Programs
                                            // entry that the completion page creates during an
                                            // install.
                                            bStatus = Privitix.Diagnostics.SystemInfo.DeleteAddRemoveProgramSlot(INSTALL_REGISTRY_KEY);
                                            m_logger.Info("AddRemoveProgramSlot removed ok = {0}", bStatus);
                                        }
                                        catch (Exception ex)
                                        {
                                            m_logger.ErrorException(ex.Message, ex);
                                        }

                                        // The outer catch sees only failures that escape the
                                        // per-step blocks, such as an Invoke call on the page. It
                                        // logs them and shows the message on the page's thread.
                                        try
                                        {
                                            try
                                            {
                                                m_logger.Info("Stopping NMEA Service");
                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CurrentNMEAService = true; });
                                                isUninstaller.StopService(PrivitixServices.PrivitixNMEA);
                                            }
                                            catch (Exception e)
                                            {
                                                m_logger.ErrorException("Error stopping NMEA Service", e);
                                            }
                                            finally
                                            {
                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CurrentNMEAService = false; });
                                            }

                                            try
                                            {
                                                m_logger.Info("Stopping Monitor Service");
                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CurrentStoppingMonitorService = true; });
                                                isUninstaller.StopService(PrivitixServices.PrivitixMonitor);
                                            }
                                            catch (Exception e4)
                                            {
                                                m_logger.ErrorException("Error when stopping Monitor Service", e4);
                                            }
                                            finally
                                            {
                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CurrentStoppingMonitorService = false; });
                                            }

                                            try
                                            {
                                                m_logger.Info("Stopping IIS Express Service");
                                                // Stopping the IIS Express service fails where it
                                                // was never installed, and that case is only logged.
                                                isUninstaller.StopService(PrivitixServices.PrivitixIISExpress);
                                            }
                                            catch (Exception e5)
                                            {
                                                m_logger.ErrorException("Error when stopping IIS Express Service. Probably not installed", e5);
                                            }

                                            try
                                            {
                                                m_logger.Info("Uninstalling Services");
                                                // UninstallService is given the installed service
                                                // folder, not a single service name.
                                                isUninstaller.UninstallService(System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "Privitix NMEA Service"));
                                            }
                                            catch (Exception e2)
                                            {
                                                m_logger.ErrorException("Error uninstalling services", e2);
                                            }

                                            try
                                            {
                                                m_logger.Info("Removing VirDirectories");
                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CurrentIISDirs = true; });
                                                // The site id defaults to 1, and an entry without a
                                                // metabase path keeps it. The marker value
                                                // "IISEXPRESS" switches both this object and IISUtil
                                                // into IIS Express mode, still with site 1. Any
                                                // other metabase path is resolved to its site id.
                                                int siteId = 1;
                                                if (InstalledPrivitixAppInfo.Value.MetabasePath != null)
                                                {
                                                    if (InstalledPrivitixAppInfo.Value.MetabasePath == "IISEXPRESS")
                                                    {
                                                        m_bUseIISExpress  = IISUtil.__useIISExpress = true;
                                                        siteId = 1;
                                                    }
                                                    else
                                                        siteId = Privitix.Diagnostics.IISInfo.GetSiteID(InstalledPrivitixAppInfo.Value.MetabasePath);
                                                }

                                                string strSiteId = siteId.ToString();

                                                // The site is stopped before its virtual directories
                                                // and app pool change, and it is started again after
                                                // them.
                                                IISUtil.GetIISInterface().StopSite(strSiteId);

                                                string strVDirTarget = InstalledPrivitixAppInfo.Value.WebDirectory;
                                                // The stored WebDirectory has its trailing slash
                                                // stripped when it is written to the registry, so
                                                // one is put back before the split. "WelmeRelServer"
                                                // becomes "WelmeRelServer/", which gives path
                                                // "WelmeRelServer" and target "/". An empty value
                                                // stays empty, so both parts are empty.
                                                if (strVDirTarget.Length > 0) strVDirTarget += "/";

                                                int index = strVDirTarget.IndexOf('/');
                                                string strPath = "";
                                                if (index != -1)
                                                {
                                                    strPath = strVDirTarget.Substring(0, index);
                                                    strVDirTarget = strVDirTarget.Substring(index);
                                                }

                                                // With a stored WebDirectory of "app", strPath is
                                                // "app" and the target is "/".
                                                // RemoveVirtualDirectories receives the site, the
                                                // parent path and the remaining path, in that order.
                                                isUninstaller.RemoveVirtualDirectories(strSiteId,
                                                    strPath, strVDirTarget);

                                                // Application pools are handled only when IIS
                                                // reports major version 6 or higher. With no IIS
                                                // version info, both the root reassignment and the
                                                // pool deletion are skipped.
                                                Privitix.Diagnostics.IISInfo.IISVersionInfo? iisInfo = Privitix.Diagnostics.IISInfo.GetIISVersion();
                                                if (iisInfo != null && iisInfo.Value.Major >= 6)
                                                {
                                                    // When the install occupied the site root, the root
                                                    // is handed back to DefaultAppPool before the
                                                    // WelmeRelServer pool is deleted.
                                                    if (InstalledPrivitixAppInfo.Value.WebDirectory == "/")
                                                        IISUtil.GetIISInterface().AssignVDirToAppPool(strSiteId, strPath, "DefaultAppPool");

                                                    bool bStat = IISUtil.GetIISInterface().DeleteAppPool("WelmeRelServer");
                                                    m_logger.Info("Deleting Application Pool OK status: {0}", bStat);
                                                }
                                                IISUtil.GetIISInterface().StartSite(strSiteId);

                                                // The IIS mark is ticked only when every call in
                                                // this block returned without throwing.
                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CheckIISDirs = true; uninstallPage.CurrentIISDirs = false; });
                                            }
                                            catch (Exception e2)
                                            {
                                                m_logger.ErrorException("Error removing VDirs", e2);
                                            }

                                            try
                                            {
                                                // Both folders the install created under the target
                                                // are removed, IIS first. The bar is set to 0 only
                                                // after both calls return.
                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CurrentRemoveFiles = true; });

                                                m_logger.Info("Removing files: Path = {0}", System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "IIS"));
                                                isUninstaller.RemoveFiles(System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "IIS"));

                                                m_logger.Info("Removing files: Path = {0}", System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "Privitix NMEA Service"));
                                                isUninstaller.RemoveFiles(System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "Privitix NMEA Service"));

                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.CheckRemoveFiles = true; uninstallPage.CurrentRemoveFiles = false; });
                                                uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.ProgressbarRemoveValue = 0; });

                                            }
                                            catch (Exception e3)
                                            {
                                                m_logger.ErrorException("Error removing files", e3);
                                            }

                                            try
                                            {
                                                m_logger.Info("Try to remove WelmeRelServer Registry key");
                                                // The product registry key is deleted after the
                                                // services, directories and files, whose paths all
                                                // came from it.
                                                bStatus = Privitix.Diagnostics.SystemInfo.DeletePrivitixRegistryKey(REGISTRY_KEY_NAME);
                                                m_logger.Info("RegistryKey removed Ok = {0}", bStatus);
                                            }
                                            catch (Exception ex1)
                                            {
                                                m_logger.ErrorException("Error removing registry keys", ex1);
                                            }

                                            try
                                            {
                                                // The Start Menu folder comes from the common
                                                // programs special folder, the same place where the
                                                // completion page creates the shortcuts.
                                                string strStartMenu = Privitix.Diagnostics.Sys.GetSpecialFolderPath(Privitix.Diagnostics.Sys.CSIDL.COMMON_PROGRAMS);
                                                string strStartMenuPath = System.IO.Path.Combine(strStartMenu, "WelmeRel Server");
                                                isUninstaller.RemoveFiles(strStartMenuPath);
                                            }
                                            catch (Exception ex1)
                                            {
                                                m_logger.ErrorException("Failed to remove Start Menu directory", ex1);
                                            }

                                            // StepDone is set only when the end of the sequence is
                                            // reached. Because the per-step blocks catch their own
                                            // failures, this end is reached even when single steps
                                            // failed.
                                            uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.StepDone = true; uninstallPage.labelDoneVisibility = true; });
                                        }
                                        catch (Exception ex1)
                                        {
                                            m_logger.ErrorException(ex1.Message, ex1);
                                            uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.ShowErrorDialog(ex1.Message); });
                                        }
                                    }
                                    finally
                                    {

                                        // The finally block always re-enables Finish and restores
                                        // the process-wide cross-thread check, whether the
                                        // sequence ended normally or through the outer catch.
                                        uninstallPage.Invoke((MethodInvoker)delegate { uninstallPage.GetWizard().EnableButton(WizardButtons.Finish, true); });
                                        System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = true;
                                    }


                                })).Start();


                        }
                    }
                    );

                uninstallPage.WizardFinish += new System.ComponentModel.CancelEventHandler(
                delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                {
                    // Finish is refused until the worker has set StepDone, which happens only
                    // after the last removal step.
                    cArg.Cancel = !uninstallPage.StepDone;
                });

            }

            if (WizardMode == WizardMode.Install)
            {

                // In Install mode the database selection page is index 1, after the welcome page.
                DatabaseSelectionPage dbSelectPage = new DatabaseSelectionPage();
                installWizard.Pages.Add(dbSelectPage);

                // A shared placeholder holds index 2 until the selection page's PreNext builds the
                // real setup page for the chosen database type and puts it in that slot.
                ADatabaseSetupWizardPage dbSetupPage = DummyDatabaseSetupPage.ms_DummyDatabasePage;
                installWizard.Pages.Add(dbSetupPage);

                // set up the DB selection page ======================================
                dbSelectPage.WizardPreNext += new EventHandler(
                    delegate(object src, EventArgs args)
                    {
                        m_logger.Info("Creating database setup page");
                        // dbSetupPage is a captured local, so reassigning it here also changes the
                        // page seen by the selection page's Next handler and by the handlers wired
                        // below.
                        dbSetupPage = GetDatabaseSetupWizardPage(dbSelectPage.SelectedDatabase);
                        if (dbSetupPage != null)
                        {
                            // Next runs the full database test-and-create sequence. Any status
                            // other than OK cancels the move and leaves StepDone false, so the
                            // user stays on the page to correct the settings.
                            dbSetupPage.WizardNext += new WizardPageEventHandler(
                                delegate(object sender, WizardPageEventArgs wizArg)
                                {
                                    DBTestStatus dbTestStatus = TestAndCreateDatabaseSetup(dbSetupPage);

                                    if (dbTestStatus != DBTestStatus.OK)
                                    {
                                        dbSetupPage.StepDone = false;
                                        wizArg.Cancel = true;
                                        // Authentication 1 uses a trusted connection and needs no
                                        // password. For the other modes, a blank or whitespace
                                        // password shows this hint before any prerequisite help.
                                        if (dbSetupPage.Authentication != 1 && (string.IsNullOrEmpty(dbSetupPage.Password) || dbSetupPage.Password.Trim() == string.Empty))
                                        {
                                            dbSetupPage.ShowErrorDialog("Did you forget to enter a database password?"); return;
                                        }
                                        // Name problems were already reported inside
                                        // TestAndCreateDatabaseSetup, so the prerequisite hints
                                        // are skipped for them.
                                        if (dbTestStatus == DBTestStatus.NoDBName || dbTestStatus == DBTestStatus.InvalidOrProtectedDBName)
                                            return;

                                        if (dbSetupPage is MySQLDatabaseSetupPage)
                                        {
                                            // ask the user to download MySQL if hes on localhost and its not installed
                                            if (!Prerequirements.IsMySQLCompatible() && dbSetupPage.Hostname.Equals("localhost", StringComparison.InvariantCultureIgnoreCase))
                                                Prerequirements.ShowMySQLInstalledErrorAndHelp();
                                        }
                                        else if (dbSetupPage is MSSQLDatabaseSetupPage)
                                        {
                                            // For SQL Server the help is shown whenever the
                                            // compatibility check fails; no host test applies.
                                            if (!Prerequirements.IsMSSQLCompatible())
                                                Prerequirements.ShowMSSQLInstalledErrorAndHelp();
                                        }
                                    }
                                    else
                                    {
                                        dbSetupPage.StepDone = true;
                                    }

                                });

                            dbSetupPage.WizardBack += new WizardPageEventHandler(
                                delegate(object sender, WizardPageEventArgs wizArg)
                                {
                                    m_logger.Info("Database Setup step BACK Click");
                                    installWizard.NextButtonEnabled = true;

                                });

                            dbSetupPage.WizardCancel += new System.ComponentModel.CancelEventHandler(
                                delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                                {
                                    m_logger.Info("Database Setup step CANCEL Click");
                                });

                            // Index 2 is the slot the placeholder took: welcome 0, selection 1,
                            // setup 2. Writing there swaps the page without changing the order of
                            // the path, install and completion pages after it.
                            int iDatabaseSetupPageIndex = 2;
                            installWizard.Pages[iDatabaseSetupPageIndex] = dbSetupPage;
                        }
                    });

                // do IIS check, => NEXT on database selection page
                dbSelectPage.WizardNext += new WizardPageEventHandler(
                    delegate(object sender, WizardPageEventArgs wizArg)
                    {
                        // Decides whether the install uses native IIS or IIS Express before the
                        // database page appears. Server editions may get Windows features enabled.
                        // Desktops use native IIS, an installed IIS Express, or are offered an IIS
                        // Express install. ASP.NET is then registered when needed and MDAC is
                        // checked, and the move is cancelled when IIS or MDAC is not usable.
                        m_logger.Info("database selection page NEXT click");

                        // Check IIS Compatibility
                        // ========= IIS PREREQs ====================================
                        Privitix.Diagnostics.IISInfo.IISVersionInfo? iisVer = Privitix.Diagnostics.IISInfo.GetIISVersion();
                        m_logger.Info("IIS Installed: {0}", iisVer != null);
                        // Native IIS counts when its major version is 5 or more. For example,
                        // major 7 passes, while no IIS at all gives a null version and fails.
                        bool bIsIISAlreadyComp = iisVer != null && iisVer.Value.Major >= 5;

                        m_logger.Info("Native IIS compatible = {0}", bIsIISAlreadyComp);

                        bool bIsIISExpressInstalled = Privitix.Diagnostics.IISInfo.IsIISExpressInstalled();
                        m_logger.Info("IIS Express installed: {0}", bIsIISExpressInstalled);

                        bool bIsServer = Privitix.Diagnostics.SystemInfo.IsWindowsServerInstalled();
                        m_logger.Info("Windows Server version installed: {0}", bIsServer);

                        // for Servers
                        // 1) enable features, check alreadyComp again
                        // 2) see if they can use DISM, if so, use it, else complain
                        if (bIsServer)
                        {
                            //recheck winfeatures
                            CheckAndInstallWindowsFeatures();

                            // After features are enabled the IIS version is read again, because
                            // the first probe ran before they were installed.
                            if (!bIsIISAlreadyComp) // recheck again!!
                            {
                                iisVer = Privitix.Diagnostics.IISInfo.GetIISVersion();
                                bIsIISAlreadyComp = iisVer != null && iisVer.Value.Major >= 5;

                                m_logger.Info("Native IIS compatible (post install check) = {0}", bIsIISAlreadyComp);

                            }
                            if (bIsIISAlreadyComp)
                            {
                                m_logger.Info("Server Windows with native IIS installed => use native IIS");
                                m_bIsIISComp = true; // all good
                            }
                            else if (!Privitix.Diagnostics.SystemInfo.IsDISMAvailable())
                            {
                                m_logger.Info("Server Windows with no native IIS => require installation");
                                if (dbSelectPage.ShowErrorDialog("Please install/enable Internet Information Services (IIS) and ASP.NET.\r\nThen restart the installer") == DialogResult.OK)
                                {
                                    dbSelectPage.GetWizard().Close();
                                    return;
                                }
                            }
                            else
                            {
                                // With DISM available, the server counts as IIS compatible.
                                m_bIsIISComp = true;
                            }
                        }
                        // for NON Servers
                        // 1) Do they have IIS 5 or later? => use IIS
                        // 2) If not, do they have IIS express installed 
                        // 3) If no, ask them if they want us to install IIS Express for them
                        // 4) auto run msi installer of IIS Express if OK
                        else // desktop windows
                        {
                            // A desktop with native IIS also gets any absent Windows features
                            // enabled and then uses native IIS.
                            if (bIsIISAlreadyComp)
                            {
                                //recheck winfeatures
                                CheckAndInstallWindowsFeatures();

                                m_logger.Info("Desktop Windows with native IIS => use native IIS");
                                m_bIsIISComp = true;
                            }
                            else if (bIsIISExpressInstalled)
                            {
                                m_logger.Info("Desktop Windows with no native IIS but IIS Express already installed => use IIS Express");
                                // An existing IIS Express is used. UseWow64 is set on whichever
                                // setup page the captured variable holds, and is true only on a
                                // 64-bit system. ASP.NET registration is skipped because
                                // m_bIsAspNetRegistered is set here.
                                m_bUseIISExpress = true;
                                dbSetupPage.UseWow64 = m_bUseIISExpress && Privitix.Diagnostics.SystemInfo.Is64BitSystem();
                                m_bIsIISComp = true;
                                m_bIsAspNetRegistered = true;
                            }
                            else
                            {
                                m_logger.Info("Desktop Windows with no native IIS => start installation of IIS Express");
                                if (dbSelectPage.ShowErrorDialog(
                                    "WelmeRel Server needs Internet Information Service to function.\r\n" +
                                    "Press OK to launch IIS installation program"
                                    ) == DialogResult.OK)
                                {
                                    // Even after a successful IIS Express install the move is
                                    // cancelled. The user presses Next again, and the handler then
                                    // takes the installed IIS Express branch. When IIS Express is
                                    // still not detected afterwards, the wizard is closed.
                                    if (Prerequirements.InstallIISExpress())
                                    {
                                        if (Privitix.Diagnostics.IISInfo.IsIISExpressInstalled())
                                        {
                                            m_logger.Info("IIS Express installation successful. Continuing installation");
                                            m_bUseIISExpress = true;
                                            dbSetupPage.UseWow64 = m_bUseIISExpress && Privitix.Diagnostics.SystemInfo.Is64BitSystem();
                                            m_bIsIISComp = true;
                                            m_bIsAspNetRegistered = true;
                                        }
                                        else
                                        {
                                            m_logger.Error("IIS Express installation failed? aborted?. Quitting installer");
                                            dbSelectPage.GetWizard().Close();
                                        }

                                        wizArg.Cancel = true;
                                        return;
                                    }
                                    else
                                    {
                                        // InstallIISExpress returning false is handled as the user
                                        // declining: the help page opens and the wizard closes.
                                        m_logger.Info("User chose not to install IIS Express at this time. Quitting installer.");
                                        Prerequirements.ShowHelpFile("IISExpress.html");
                                        dbSelectPage.GetWizard().Close();
                                        return;
                                    }
                                }
                            }
                        }

                        if(m_bUseIISExpress)
                        {
                            // The choice is copied into IISUtil's static flag, so the IISUtil
                            // calls on later pages run in the same mode.
                            IISUtil.__useIISExpress = true;
                        }

                        //Check IIS .NET 2.0 Compat
                        m_bIsIISNET2Comp = m_bUseIISExpress ? true : Prerequirements.IsIISNet2Compatible();
                        m_logger.Info("Is IIS .NET 2 Compatible = {0}", m_bIsIISNET2Comp);
                        m_logger.Info("Is compatible version of MySQL installed = {0}", Prerequirements.IsMySQLCompatible());
                        m_logger.Info("Is compatible version of MS SQL Server installed = {0}", Prerequirements.IsMSSQLCompatible());
                        //New validation
                        System.Text.StringBuilder sbPrereqs = new System.Text.StringBuilder();

                        // Only the IIS line is gathered. When it is present the message is shown,
                        // and the cancel decision below stops the move.
                        if (!m_bIsIISComp) sbPrereqs.AppendLine("IIS version 5 or later is required");

                        if (sbPrereqs.Length > 0)
                        {
                            dbSelectPage.ShowErrorDialog(sbPrereqs.ToString());
                        }

                        // Registration runs unless an IIS Express branch already marked ASP.NET as
                        // registered. The bar runs from 1 to 18 and steps once per callback.
                        // Cross-thread checks are off around the call because the callback updates
                        // the bar directly, and the finally block turns them back on.
                        if (!m_bIsAspNetRegistered)
                        {
                            using (NonModalMessageBox nmmb = new NonModalMessageBox("Registering ASP.NET, this might take a while..."))
                            {
                                m_logger.Info("Registering ASP.NET");
                                nmmb.progressBar.Minimum = 1;
                                nmmb.progressBar.Maximum = 18;
                                nmmb.progressBar.Value = 1;
                                nmmb.progressBar.Step = 1;
                                nmmb.Show();
                                try
                                {
                                    System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
                                    m_bIsIISNET2Comp = Privitix.Diagnostics.IISInfo.RegisterAspNet(
                                    delegate(int step)
                                    {
                                        nmmb.progressBar.PerformStep();
                                    });
                                    // The registration result sets both the .NET 2 flag and the
                                    // registered flag.
                                    m_bIsAspNetRegistered = m_bIsIISNET2Comp;
                                }
                                finally
                                {
                                    System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = true;
                                }
                                m_logger.Info("Register ASP.NET DONE");
                            }

                            // A failed registration is reported, but the cancel decision below
                            // depends only on IIS and MDAC.
                            if (!m_bIsAspNetRegistered)
                            {
                                dbSelectPage.ShowErrorDialog(
                                    "IIS is not configured properly for .NET 2.0" +
                                    "\nTry to run aspnet_iisregister.exe -i " +
                                    "\nFor more info see: http://msdn2.microsoft.com/en-us/library/k6h9cz8h(VS.80).aspx");
                            }
                        }

                        bool bIsMDacComp = Prerequirements.IsMDACCompatible();

                        if (!bIsMDacComp)
                        {
                            Prerequirements.ShowMDACErrorAndHelp();
                        }

                        // cancel the wizardpage if we found a config prob
                        wizArg.Cancel = !m_bIsIISComp || !bIsMDacComp;

                        // StepDone follows the cancel decision. With IIS usable and MDAC present,
                        // Cancel is false and StepDone is true. If either check fails, the user
                        // stays on this page with StepDone false.
                        dbSelectPage.StepDone = !wizArg.Cancel;

                    });



                dbSelectPage.WizardBack += new WizardPageEventHandler(
                    delegate(object sender, WizardPageEventArgs wizArg)
                    {
                        m_logger.Info("Database Selection BACK click");
                        installWizard.NextButtonEnabled = true;
                    });

                dbSelectPage.WizardCancel += new System.ComponentModel.CancelEventHandler(
                    delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                    {
                        m_logger.Info("Database Selection CANCEL click");
                    });
            }

            // The path page object exists in every mode because the install worker and the
            // completion page read the selected web site from it. It is added to the wizard only
            // for Install and Upgrade.
            PathSetupPage pathSetupPage = new PathSetupPage();
            if (this.WizardMode == WizardMode.Install || this.WizardMode == WizardMode.Upgrade)
            {
                installWizard.Pages.Add(pathSetupPage);
                
                PathSetupStep psPathSetup = new PathSetupStep();
                // Each activation resets StepDone, wires the path-change check, loads the site
                // list and prefills the fields. Any exception, including the deliberate one for an
                // empty site list, lands in the catch and is shown on the page.
                pathSetupPage.SetActive += new System.ComponentModel.CancelEventHandler(
                    delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                    {
                        try
                        {
                            pathSetupPage.StepDone=false;

                            // The Next button follows ValidateFilePath on every path change, so an
                            // invalid path cannot move on.
                            pathSetupPage.PathChanged += new EventHandler(
                                delegate(object sender2, EventArgs e)
                                {
                                    if (InstalledPrivitixAppInfo != null)
                                    {
                                        // For installs at or above the version threshold, the
                                        // keep-files box shows only when the new path differs from
                                        // the installed one, ignoring backslashes and spaces at
                                        // either end. For example, "C:\S\" and "C:\S" compare
                                        // equal, so the box is hidden.
                                        if (InstalledPrivitixAppInfo.Value.Version >= new Version("1.1.0.079"))
                                        {
                                            pathSetupPage.cbKeepFilesVisible = pathSetupPage.FilePath.Trim('\\', ' ')
                                                != InstalledPrivitixAppInfo.Value.InstallPath.Trim('\\', ' ');
                                        }
                                    }

                                    pathSetupPage.GetWizard().EnableButton(
                                        WizardButtons.Next,
                                        Privitix.Diagnostics.Sys.ValidateFilePath(pathSetupPage.FilePath));
                                });

                            // An empty site list disables the page and Next, then throws so that
                            // the catch shows the message.
                            pathSetupPage.WebSites = new List<Privitix.Diagnostics.IISInfo.WebSite>(WelmeRel.ServerInstall.IISUtil.GetIISInterface().GetWebSites());
                            if (pathSetupPage.WebSites.Count == 0)
                            {
                                pathSetupPage.Enabled = false;
                                pathSetupPage.GetWizard().EnableButton(WizardButtons.Next, false);
                                throw new Exception("No Web Sites found");
                            }

                            if (InstalledPrivitixAppInfo != null)
                            {
                                pathSetupPage.FilePath = InstalledPrivitixAppInfo.Value.InstallPath;
                                pathSetupPage.VirtualDirectory = InstalledPrivitixAppInfo.Value.WebDirectory;

                                int index = pathSetupPage.WebSites.FindIndex(
                                    delegate(Privitix.Diagnostics.IISInfo.WebSite site)
                                    {
                                        // An upgrade preselects the site whose metabase path
                                        // matches the stored one. With no match FindIndex returns
                                        // -1, and the first site is chosen.
                                        return (site.MetabasePath == InstalledPrivitixAppInfo.Value.MetabasePath);
                                    });
                                pathSetupPage.SelectedWebSite = (index == -1) ? 0 : index;

                            }
                            else
                            {
                                if (pathSetupPage.GetSelectedWebSite() != null)
                                {
                                    // Fresh installs default to %SystemDrive%\WelmeRelServer with
                                    // the virtual directory "WelmeRelServer".
                                    pathSetupPage.FilePath = System.Environment.ExpandEnvironmentVariables("%SystemDrive%\\WelmeRelServer");
                                    pathSetupPage.VirtualDirectory = "WelmeRelServer";
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            m_logger.ErrorException("Error during Path Setup Step", e1);
                            pathSetupPage.ShowErrorDialog(e1.Message);
                        }
                    });

                pathSetupPage.WizardNext += new WizardPageEventHandler(
                    delegate(object sender, WizardPageEventArgs wizArg)
                    {
                        // The virtual directory entered on this page becomes m_strVDirTarget. The
                        // install worker, the Back handler, the registry write and the start URL
                        // all read it later.
                        m_strVDirTarget = pathSetupPage.VirtualDirectory;
                        // The virtual directory always ends in "/" after this line, for example
                        // "WelmeRelServer" becomes "WelmeRelServer/" and an empty entry becomes
                        // "/". The IndexOf('/') splits further down therefore always find a slash.
                        m_strVDirTarget += m_strVDirTarget.EndsWith("/") ? string.Empty : "/";

                        // Install paths longer than 50 characters are rejected; a path of exactly
                        // 50 passes.
                        if (pathSetupPage.FilePath.Length > 50)
                        {
                            Prerequirements.ShowHelpFile("InstallPathTooLong.html");
                            pathSetupPage.StepDone = false;
                            wizArg.Cancel = true;
                        }
                        else
                        {
                            try
                            {
                                // DirectoryInfo throws on a malformed path, and the catch shows
                                // the message and cancels. A rooted path whose folder does not
                                // exist yet is created here.
                                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(pathSetupPage.FilePath);

                                if (!System.IO.Path.IsPathRooted(pathSetupPage.FilePath))
                                {
                                    pathSetupPage.ShowErrorDialog("Install path must be absolute");
                                    wizArg.Cancel = true;
                                }
                                else if (!di.Exists)
                                {
                                    di.Create();
                                }
                            }
                            catch (Exception e1)
                            {
                                pathSetupPage.ShowErrorDialog(e1.Message); wizArg.Cancel = true;
                            }

                            string strInstallerPath = Application.StartupPath;

                            // The check is a case-insensitive substring test. With the installer
                            // at "C:\dl\setup", a target of "c:\DL\setup\srv" is rejected, and so
                            // is the installer folder itself.
                            if (pathSetupPage.FilePath.IndexOf(strInstallerPath, StringComparison.InvariantCultureIgnoreCase) != -1)
                            {
                                pathSetupPage.ShowErrorDialog("You can not install WelmeRel Server in a subfolder of the directory you unzipped the install wizard to. Please chose another directory.");
                                pathSetupPage.StepDone = false;
                                wizArg.Cancel = true;
                            }
                            else
                            {
                                string userSpecifiedPath = pathSetupPage.FilePath;

                                // A trailing backslash is added before GetFullPath so the install
                                // target always ends in a separator, for example
                                // "C:\WelmeRelServer" becomes "C:\WelmeRelServer\". Later
                                // Path.Combine calls and the prefix checks depend on this form.
                                m_strInstallTarget = System.IO.Path.GetFullPath((userSpecifiedPath.EndsWith(@"\")) ? userSpecifiedPath : userSpecifiedPath + @"\");
                                // The page shows the normalized path, so the user sees the folder
                                // that will actually be used.
                                pathSetupPage.FilePath = m_strInstallTarget;

                                // The metabase path of the chosen site is kept for the registry
                                // entry written on the completion page. Uninstall and upgrade
                                // later use it to find the site again.
                                m_strMetaBasePath = pathSetupPage.WebSites[pathSetupPage.SelectedWebSite].MetabasePath;
                                bKeepOldInstallation = pathSetupPage.KeepFiles;

                                // StepDone also takes any cancel set by the path checks above,
                                // because a relative path or a creation failure cancels without
                                // leaving this branch.
                                pathSetupPage.StepDone = !wizArg.Cancel;
                            }
                        }

                    });

                pathSetupPage.WizardBack += new WizardPageEventHandler(
                    delegate(object sender, WizardPageEventArgs wizArg)
                    {
                        m_logger.Info("Path Setup Step BACK");
                    });

                pathSetupPage.WizardCancel += new System.ComponentModel.CancelEventHandler(
                    delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                    {
                        m_logger.Info("Path Setup Step CANCEL");
                    });
            }

            // ==================== Copy files step ====================
            if (this.WizardMode == WizardMode.Install || this.WizardMode == WizardMode.Upgrade)
            {
                //====================================================
                InstallPage installPage = new InstallPage();
                // The install page follows the path page. Its handlers share m_ISInstaller and
                // lstCopiedFiles, so the Back handler can undo what activation copied.
                installWizard.Pages.Add(installPage);

                InstallStep m_ISInstaller = new InstallStep();
                // lstCopiedFiles collects the destination of every file copied without error;
                // rollback and Back delete exactly these paths.
                List<string> lstCopiedFiles = new List<string>();
                try
            {
                installPage.SetActive += new System.ComponentModel.CancelEventHandler(
                delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                {
                    m_logger.Info("File installer Step ACTIVE");
                    // Work runs only while the step is not done, so returning to this page after a
                    // finished install does not copy again.
                    if (!installPage.StepDone)
                    {
                        // The process-wide cross-thread check is switched off before the worker
                        // thread starts touching the page.
                        System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
                        installPage.GetWizard().EnableButton(WizardButtons.Next, false);
                        installPage.GetWizard().EnableButton(WizardButtons.Back, false);
                        installPage.StepDone = false;
                        installPage.CheckCopyResources = false;
                        installPage.CheckConfigIIS = false;
                        installPage.CheckInstallingMonitorService = false;
                        installPage.CheckInstallingNMEAService = false;
                        installPage.CheckStartingServices = false;
                        installPage.LabelDoneVisibility = false;
                        installPage.ProgressbarCopyReverse = false;

                        // The bar's maximum is the file count of the product's IIS and service
                        // folders, plus the Deploy folder only when the target has no Deploy
                        // folder yet. For example, 200 and 40 files, with a 10-file Deploy and no
                        // target Deploy, give 250.
                        int filecount = Privitix.IO.FS.CountFiles(
                            System.IO.Path.Combine(strProductDirectory, "IIS"))
                            + Privitix.IO.FS.CountFiles(System.IO.Path.Combine(strProductDirectory, "Privitix NMEA Service"));

                        // count number of files only if the target doesn't contain an installer
                        System.IO.DirectoryInfo diDeploy = new System.IO.DirectoryInfo(
                            System.IO.Path.Combine(m_strInstallTarget, "Deploy"));
                        // DirectoryInfo caches this first Exists answer, so the worker's later
                        // check sees the same result and copies Deploy exactly when it was
                        // counted.
                        if(!diDeploy.Exists)
                        {
                            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(
                                    System.IO.Path.Combine(strProductDirectory, "Deploy"));
                            if (di.Exists)
                            {
                                filecount += Privitix.IO.FS.CountFiles(System.IO.Path.Combine(strProductDirectory, "Deploy"));
                            }
                        }
                        installPage.ProgressbarCopyMaximum = filecount;

                        // This flag is shared between the copy error handler and the worker
                        // thread. Once set, the remaining copy steps are skipped and the files
                        // copied so far are removed.
                        bool bRollbackCopy = false;
                        // A copy error shows Abort, Retry and Ignore on the page's thread. Abort
                        // cancels the copy and sets the rollback flag; Retry calls CopyFile again
                        // with the same source and destination; Ignore skips the file. A
                        // successful copy is unblocked, recorded for rollback and counted on the
                        // bar.
                        m_ISInstaller.FileCopyed += new FileOperationEventHandler(
                            delegate(object sender2, FileOperationEventArgs e)
                            {
                                if (e.Status == FileOperationStatus.Error)
                                {
                                    switch ((DialogResult)installPage.Invoke(new Func<DialogResult>(() => MessageBox.Show(
                                        e.Message,
                                        "Error",
                                        MessageBoxButtons.AbortRetryIgnore))))
                                    {
                                        case DialogResult.Abort:
                                            e.Cancel = true;
                                            bRollbackCopy = true;
                                            break;
                                        case DialogResult.Retry:
                                            m_ISInstaller.CopyFile(e.Src, e.Dst);
                                            break;
                                        case DialogResult.Ignore:
                                            break;
                                    }
                                }
                                else
                                {
                                    Privitix.IO.FS.UnblockFile(e.Dst);
                                    lstCopiedFiles.Add(e.Dst);
                                    installPage.Invoke((MethodInvoker)delegate { installPage.LabelFileName = e.Dst; installPage.ProgressbarCopyPerformStep(); });
                                }
                            });

                        // The monitor service drives its own marks; every other service is shown
                        // as the NMEA service.
                        m_ISInstaller.ServiceInstalling += new ServiceInstallerEventHandler(
                        delegate(object sender2, ServiceInstalingEventArgs e)
                        {
                            if (e.Service == PrivitixServices.PrivitixMonitor)
                            {
                                installPage.Invoke((MethodInvoker)delegate { installPage.CurrentInstallingMonitorService = true; });
                            }
                            else
                            {
                                installPage.Invoke((MethodInvoker)delegate { installPage.CurrentInstallingNMEAService = true; });
                            }
                        });
                        m_ISInstaller.ServiceInstalled += new ServiceInstallerEventHandler(
                            delegate(object sender2, ServiceInstalingEventArgs e)
                            {
                                if (e.Service == PrivitixServices.PrivitixMonitor)
                                {
                                    installPage.Invoke((MethodInvoker)delegate { installPage.CheckInstallingMonitorService = e.ExitStatus; installPage.CurrentInstallingMonitorService = false; });
                                }
                                else
                                {
                                    installPage.Invoke((MethodInvoker)delegate { installPage.CheckInstallingNMEAService = e.ExitStatus; installPage.CurrentInstallingNMEAService = false; });
                                }
                            });

                        // The starting and started events drive one shared mark for all services.
                        m_ISInstaller.ServiceStarting += new ServiceInstallerEventHandler(
                        delegate(object sender2, ServiceInstalingEventArgs e)
                        {
                            installPage.Invoke((MethodInvoker)delegate { installPage.CurrentStartingServices = true; });
                        });

                        m_ISInstaller.ServiceStarted += new ServiceInstallerEventHandler(
                            delegate(object sender2, ServiceInstalingEventArgs e)
                            {
                                installPage.Invoke((MethodInvoker)delegate { installPage.CheckStartingServices = e.ExitStatus; installPage.CurrentStartingServices = false; });
                            });
                        
                        // m_strInstallTarget ends in a backslash, so these are plain subfolders,
                        // for example "C:\S\IIS".
                        string strIISDir = System.IO.Path.Combine(m_strInstallTarget, "IIS");
                        string strServiceDir = System.IO.Path.Combine(m_strInstallTarget, "Privitix NMEA Service");
                        string strDeployDir = System.IO.Path.Combine(m_strInstallTarget, "Deploy");

                        // build destination Maps dir
                        if (this.WizardMode == WizardMode.Upgrade)
                        {
                            if (InstalledPrivitixAppInfo != null)
                            {
                                // An IIS Express install leaves m_strMapPath as it is, because
                                // there is no metabase virtual directory to read it from.
                                if (InstalledPrivitixAppInfo.Value.MetabasePath == "IISEXPRESS")
                                {
                                    m_logger.Warn("Upgrading WelmeRel Server in IIS Express mode currently doesn't allow Map Path change");
                                }
                                else
                                {
                                    // For native IIS, the Maps virtual directory under the old web
                                    // directory is looked up, for example the metabase path plus
                                    // "/app/Maps". When it is found, its physical folder is
                                    // reused, so the new install points at the same maps.
                                    Privitix.Diagnostics.IISInfo.VirtualDir newmaps =
                                        Privitix.Diagnostics.IISInfo.GetVirtualDir(InstalledPrivitixAppInfo.Value.MetabasePath + "/"
                                        + InstalledPrivitixAppInfo.Value.WebDirectory + "/Maps");
                                    if (newmaps != null)
                                    {
                                        m_strMapPath = newmaps.PhysicalPath;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For fresh installs, Maps sits beside the IIS folder, for example
                            // "C:\WelmeRelServer\Maps".
                            m_strMapPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(strIISDir, @"..\Maps"));
                        }

                        // The worker first stops the three services and ignores errors. For an
                        // upgrade it then removes the old installation. Next it copies the product
                        // folders and the uninstaller, and finally either rolls back or configures
                        // IIS and installs and starts the services. bRollbackCopy, shared with the
                        // copy error handler, gates every later copy step.
                        new System.Threading.Thread(new System.Threading.ThreadStart(
                        () =>
                        {
                            // forget about results, we just need this to work once for the code below to work properly (bug in service / sc?)
                            try { m_logger.Info("Try to stop sys monitor service"); m_ISInstaller.StopService(PrivitixServices.PrivitixMonitor); }
                            catch { }
                            try { m_logger.Info("Try to stop NMEA service"); m_ISInstaller.StopService(PrivitixServices.PrivitixNMEA); }
                            catch { }

                            try { m_logger.Info("Try to stop IIS Express service"); m_ISInstaller.StopService(PrivitixServices.PrivitixIISExpress); }
                            catch { }

                            //==============
                            // if this is an installer created to upgrade from a previous version, remove unnecessary directory

                            if (this.WizardMode == WizardMode.Upgrade && InstalledPrivitixAppInfo != null)
                            {
                                installPage.Invoke((MethodInvoker)delegate { installPage.LabelFileName = "Preparing upgrade..."; });

                                // Installs at or above the version threshold are removed piece by
                                // piece: first virtual directories and app pool, then services,
                                // then the old files after the Resources folder is saved to a temp
                                // folder. Older installs go through SystemInfo.UninstallProgram
                                // instead.
                                if (InstalledPrivitixAppInfo.Value.Version >= new Version("1.1.0.079"))
                                {

                                    try
                                    {
                                        m_logger.Info("Try to remove old VDirs = {0}", InstalledPrivitixAppInfo.Value.WebDirectory);

                                        // Site id resolution matches the uninstall path: the
                                        // default is 1, the "IISEXPRESS" marker keeps 1 and turns
                                        // on IIS Express mode, and other metabase paths are looked
                                        // up.
                                        int siteId = 1;
                                        if (InstalledPrivitixAppInfo.Value.MetabasePath != null)
                                        {
                                            if (InstalledPrivitixAppInfo.Value.MetabasePath == "IISEXPRESS")
                                            {
                                                m_bUseIISExpress = IISUtil.__useIISExpress = true;
                                                siteId = 1;
                                            }
                                            else
                                                siteId = Privitix.Diagnostics.IISInfo.GetSiteID(InstalledPrivitixAppInfo.Value.MetabasePath);
                                        }

                                        string strSiteId = siteId.ToString();
                                        IISUtil.GetIISInterface().StopSite(strSiteId);

                                        string strVDirTarget = InstalledPrivitixAppInfo.Value.WebDirectory;
                                        // The stored WebDirectory has no trailing slash, so one is
                                        // appended before the split: "app" gives parent "app" and
                                        // remainder "/".
                                        if (strVDirTarget.Length > 0) strVDirTarget += "/";

                                        int index = strVDirTarget.IndexOf('/');
                                        string strPath = "";
                                        if (index != -1)
                                        {
                                            strPath = strVDirTarget.Substring(0, index);
                                            strVDirTarget = strVDirTarget.Substring(index);
                                        }

                                        m_ISInstaller.RemoveVirtualDirectories(strSiteId,
                                            strPath, strVDirTarget);

                                        Privitix.Diagnostics.IISInfo.IISVersionInfo? iisInfo = Privitix.Diagnostics.IISInfo.GetIISVersion();
                                        if (iisInfo != null && iisInfo.Value.Major >= 6)
                                        {
                                            bool bStat = IISUtil.GetIISInterface().DeleteAppPool("WelmeRelServer");
                                        }
                                        IISUtil.GetIISInterface().StartSite(strSiteId);
                                    }
                                    catch (Exception e1)
                                    {
                                        m_logger.ErrorException("InstallStep: Upgrading; Removing Old VDirs", e1);
                                        // Failures while removing old directories, services or
                                        // files abort the installation as a copy error does, so
                                        // the removals after them and the copy below do not run.
                                        installPage.Invoke((MethodInvoker)delegate { MessageBox.Show("Aborting installation due to following error:\n" + e1.Message, "Error"); });
                                        bRollbackCopy = true;
                                    }

                                    try
                                    {
                                        // Doesn't work in all cases (NMEA Service can come from 1.2.1), but because of bug in service uninstall code it is necessary to keep this
                                        m_logger.Info("Uninstalling Services Path = {0}", System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "Privitix NMEA Service"));
                                        // The services are uninstalled only when the virtual
                                        // directory removal did not already set the rollback flag.
                                        if (!bRollbackCopy) m_ISInstaller.UninstallService(System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "Privitix NMEA Service"));
                                    }
                                    catch (Exception e1)
                                    {
                                        m_logger.ErrorException("InstallStep: Upgrading; Uninstalling Old Services", e1);
                                        installPage.Invoke((MethodInvoker)delegate { MessageBox.Show("Aborting installation due to following error:\n" + e1.Message, "Error"); });
                                        bRollbackCopy = true;

                                    }

                                    //fix for dupe resources remaining when upgrading
                                    string strTempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
                                    try
                                    {
                                        installPage.Invoke((MethodInvoker)delegate { installPage.CurrentCopyResources = true; });
                                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(
                                            System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, @"IIS\Resources"));
                                        if (di.Exists)
                                        {
                                            // The old Resources folder is copied aside before the
                                            // old files are removed. Files copied here are also
                                            // recorded through FileCopyed, but the list is cleared
                                            // before the main copy.
                                            m_ISInstaller.CopyDirectory(di.FullName, strTempDir);
                                        }
                                    }
                                    catch (Exception e5)
                                    {
                                        m_logger.ErrorException("Error copying languages to temp", e5);
                                        installPage.Invoke((MethodInvoker)delegate { installPage.CheckCopyResources = false; installPage.CurrentCopyResources = false; });
                                    }
                                    try
                                    {
                                        //At v 1.6.3 Old files must be removed to resolve files dependence conflict of files systray.dll and dbServers.
                                        m_logger.Info("Keep old files? = {0}", bKeepOldInstallation);
                                        // Old IIS and service files are removed unless the user
                                        // chose to keep them or an earlier step set the rollback
                                        // flag.
                                        if (!bKeepOldInstallation && !bRollbackCopy)
                                        {
                                            m_logger.Info("Removing files: Path = {0}", System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "IIS"));
                                            m_ISInstaller.RemoveFiles(System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "IIS"));

                                            m_logger.Info("Removing files: Path = {0}", System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "Privitix NMEA Service"));
                                            m_ISInstaller.RemoveFiles(System.IO.Path.Combine(InstalledPrivitixAppInfo.Value.InstallPath, "Privitix NMEA Service"));
                                        }
                                    }
                                    catch (Exception e5)
                                    {
                                        m_logger.ErrorException("InstallStep: Upgrading; removing Old Files", e5);
                                        installPage.Invoke((MethodInvoker)delegate { MessageBox.Show("Aborting installation due to following error:\n" + e5.Message, "Error"); });
                                        bRollbackCopy = true;
                                    }

                                    try
                                    {
                                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(strTempDir);
                                        if (di.Exists)
                                        {
                                           // The saved Resources are copied into the new IIS
                                           // folder, and the temp folder is deleted together with
                                           // its contents.
                                           m_ISInstaller.CopyDirectory(di.FullName, System.IO.Path.Combine(strIISDir, @"Resources"));
                                        }
                                        di.Delete(true);
                                        installPage.Invoke((MethodInvoker)delegate { installPage.CheckCopyResources = true; });
                                    }
                                    catch (Exception e5)
                                    {
                                        m_logger.ErrorException("Error copying languages", e5);
                                        installPage.Invoke((MethodInvoker)delegate { installPage.CheckCopyResources = false; installPage.CurrentCopyResources = false; });
                                    }
                                }
                                //Old Installation. Before v1.1.0.079 installer is not full compatible. It cann't remove VDirs and can't automaticaly call appwiz.cpl from ISInstaller.
                                else
                                {
                                    try
                                    {

                                        // For older installs, site 1 is stopped and the program is
                                        // removed through UninstallProgram with the display name.
                                        // Failures are only logged, and the copy continues.
                                        IISUtil.GetIISInterface().StopSite("1");
                                        m_logger.Info("Uninstalling using InstallShield");
                                        Privitix.Diagnostics.SystemInfo.UninstallProgram(INSTALL_DISPLAY_NAME);
                                    }
                                    catch (Exception e4)
                                    {
                                        m_logger.ErrorException("InstallStep: Starting InstallShield uninstaller", e4);
                                    }
                                }
                            }

                            //=================
                            // copy files, stop on backstep click

                            // only copy over files if we pick it
                            lstCopiedFiles.Clear();
                            try
                            {
                                // Each copy runs only while no earlier step has set the rollback
                                // flag, so choosing Abort in the copy error dialog stops the
                                // folders that follow.
                                if (!bRollbackCopy)
                                {
                                    installPage.Invoke((MethodInvoker)delegate { installPage.CheckCopyResources = true; installPage.CurrentCopyResources = false; });
                                    m_ISInstaller.CopyDirectory(System.IO.Path.Combine(strProductDirectory, "IIS"), strIISDir);
                                }

                                if (!bRollbackCopy)
                                {
                                    m_ISInstaller.CopyDirectory(System.IO.Path.Combine(strProductDirectory, "Privitix NMEA Service"), strServiceDir);
                                }

                                
                                if (!bRollbackCopy)
                                {
                                    if (diDeploy.Exists == false)
                                    {
                                        m_ISInstaller.CopyDirectory(System.IO.Path.Combine(strProductDirectory, "Deploy"), strDeployDir);
                                    }
                                }

                            }
                            catch (Exception e1)
                            {
                                m_logger.ErrorException("InstallPage: Copying Files", e1);
                                installPage.Invoke((MethodInvoker)delegate { MessageBox.Show("Aborting installation due to following error:\n" + e1.Message, "Error"); });
                                bRollbackCopy = true;
                            }
                            // Copy uninstaller
                            try
                            {
                                if (!bRollbackCopy)
                                {
                                    // The running installer is copied into an uninstall folder
                                    // under the target as Uninstall.exe, together with its log
                                    // configuration, its logo and IIS helper DLL under Resources,
                                    // and every DLL at the top of the installer folder,
                                    // overwriting older copies. The Add/Remove entry and the Start
                                    // Menu shortcut point at this file.
                                    string path = System.IO.Path.Combine(m_strInstallTarget, "uninstall");
                                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(path, "Resources"));
                                    System.IO.File.Copy(System.IO.Path.Combine(Application.StartupPath, "Install.exe"), System.IO.Path.Combine(path, "Uninstall.exe"), true);
                                    System.IO.File.Copy(System.IO.Path.Combine(Application.StartupPath, "NLog.config"), System.IO.Path.Combine(path, "NLog.config"), true);
                                    System.IO.File.Copy(System.IO.Path.Combine(Application.StartupPath, "Resources\\wizard_logo.jpg"), System.IO.Path.Combine(path, "Resources\\wizard_logo.jpg"), true);
                                    System.IO.File.Copy(System.IO.Path.Combine(Application.StartupPath, "Resources\\Privitix.IIS7.dll"), System.IO.Path.Combine(path, "Resources\\Privitix.IIS7.dll"), true);
                                    foreach (string strDll in System.IO.Directory.GetFiles(Application.StartupPath, "*.dll", System.IO.SearchOption.TopDirectoryOnly))
                                    {
                                        System.IO.File.Copy(strDll, System.IO.Path.Combine(System.IO.Path.Combine(m_strInstallTarget, "uninstall"), System.IO.Path.GetFileName(strDll)), true);
                                    }
                                }
                            }
                            catch (Exception e1)
                            {
                                m_logger.ErrorException("InstallPage: Copying Files", e1);
                                installPage.Invoke((MethodInvoker)delegate { MessageBox.Show("Aborting installation due to following error:\n" + e1.Message, "Error"); });
                                bRollbackCopy = true;
                            }


                            if (bRollbackCopy)
                            {
                                // Rollback reverses the bar and deletes the recorded files.
                                // Cleanup errors are ignored, because the wizard closes with
                                // Cancel either way.
                                m_logger.Info("Rollback in file copy");

                                installPage.Invoke((MethodInvoker)delegate { installPage.ProgressbarCopyReverse = true; });
                                try
                                {
                                    m_logger.Info("Cleaning up copied files");
                                    // Rollback deletes only the files this run's copy wrote and the folders they leave empty.
                                    m_removeCopiedFiles(lstCopiedFiles);
                                }
                                catch { }

                                m_logger.Info("Exiting");

                                // The wizard is closed, on its own thread, with a Cancel result
                                // once the copy has been rolled back.
                                installPage.Invoke((MethodInvoker)delegate { installPage.GetWizard().DialogResult = System.Windows.Forms.DialogResult.Cancel; installPage.GetWizard().Close(); });
                            }
                            else
                            {
                                // create VirtualDir
                                try
                                {
                                    // IIS setup stops the chosen site, creates the app pool on IIS
                                    // 6 and later, creates the virtual directories for the
                                    // application and its Maps folder, and starts the site again.
                                    installPage.Invoke((MethodInvoker)delegate { installPage.CurrentConfigIIS = true; });
                                    m_logger.Info("Creating virtual directories");

                                    // The selected site is read on the page's thread through
                                    // Invoke, which returns it as an object; the cast turns it
                                    // back into the nullable struct.
                                    Privitix.Diagnostics.IISInfo.WebSite? ws = (Privitix.Diagnostics.IISInfo.WebSite?)installPage.Invoke(new Func<Privitix.Diagnostics.IISInfo.WebSite?>(pathSetupPage.GetSelectedWebSite));

                                    if (ws != null)
                                    {
                                        IISUtil.GetIISInterface().StopSite(ws.Value.SiteName);
                                        string strAppPoolName = null;


                                        Privitix.Diagnostics.IISInfo.IISVersionInfo? iisInfo = Privitix.Diagnostics.IISInfo.GetIISVersion();
                                        if (iisInfo != null && iisInfo.Value.Major >= 6)
                                        {
                                            strAppPoolName = "WelmeRelServer";
                                            // CreateAppPool returning false is only logged. Setup
                                            // goes on with the pool name, because the pool may
                                            // already exist.
                                            bool bStat = IISUtil.GetIISInterface().CreateAppPool(strAppPoolName);
                                            if (!bStat)
                                            {
                                                // perhaps it already existed?
                                                m_logger.Error("Failed to Create application pool. Perhaps it already existed?");
                                            }
                                            //only change identity on IIS7:x 
                                            //NetworkServices is the preferable one when using IIS 7.5 due to changed AppPool configuration
                                            if (iisInfo.Value.Major >= 7 && iisInfo.Value.Minor >= 5)
                                            {
                                                m_logger.Info("IIS 7.5. Try set NetworkService ApplicatinPool Identity");
                                                if (IISUtil.GetIISInterface().SetAppPoolIdentityNetworkService(strAppPoolName) == false)
                                                {
                                                    m_logger.Error("Could not set application pool identity to NetworkService for IIS 7.5");
                                                }
                                            }

                                            // The pool identity is read back only for the log, and
                                            // a null identity is logged as a warning.
                                            m_strAppPoolIdentity = IISUtil.GetIISInterface().GetAppPoolIdentity(strAppPoolName);
                                            m_logger.Log((m_strAppPoolIdentity == null) ? NLog.LogLevel.Warn : NLog.LogLevel.Info, "Application pool '{0}' was assigned the identity: '{1}'", strAppPoolName, (m_strAppPoolIdentity == null) ? "<null>" : m_strAppPoolIdentity);
                                        }

                                        // The target is split at its first slash into a parent
                                        // path and the remainder. "WelmeRelServer/" gives strPath
                                        // "WelmeRelServer" and strVDirTarget2 "/", and "a/b/"
                                        // gives "a" and "/b/".
                                        int index = m_strVDirTarget.IndexOf('/');
                                        string strPath = "";
                                        string strVDirTarget2 = m_strVDirTarget;
                                        if (strVDirTarget2.Length > 0) strVDirTarget2 += "/";
                                        if (index != -1)
                                        {
                                            strPath = m_strVDirTarget.Substring(0, index);
                                            strVDirTarget2 = m_strVDirTarget.Substring(index);
                                        }

                                        try
                                        {
                                            // The map folder is created when absent. A failure is
                                            // only logged, and virtual directory creation still
                                            // runs.
                                            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(m_strMapPath);
                                            if(!di.Exists)
                                            {
                                                di.Create();
                                            }
                                        }
                                        catch (Exception ex_vdir)
                                        {
                                            m_logger.ErrorException("Invalid Map path:", ex_vdir);
                                        }

                                        // Port 80 is the default. With IIS Express, when
                                        // IsPortOpen returns false for it, a dialog lets the user
                                        // pick another port, and the chosen port is appended to
                                        // the site's root URL.
                                        int applicationPort = 80;
                                        if (m_bUseIISExpress) installPage.Invoke((MethodInvoker)delegate
                                        {
                                                // check if port is free for IIS Express binding
                                            if (!Privitix.Diagnostics.Net.IsPortOpen(applicationPort))
                                            {
                                                using (ChangePort pc = new ChangePort(applicationPort))
                                                {
                                                    pc.ShowDialog();

                                                    applicationPort = pc.Port;
                                                    bool isOpen = pc.IsPortOpen;
                                                    m_logger.Info("Port: {0} will be used with IIS Express. Its state is: {1}", applicationPort, (isOpen ? "Open" : "Blocked"));

                                                    if (ws != null)
                                                    {
                                                        // WebSite is a value type, so a copy is changed and
                                                        // stored back into the site list before ws is read
                                                        // again. A root URL "R" becomes "R:8080" when 8080
                                                        // is chosen.
                                                        Privitix.Diagnostics.IISInfo.WebSite wsTemp = ws.Value;
                                                        wsTemp.RootUrl += ":" + applicationPort;
                                                        pathSetupPage.WebSites[pathSetupPage.SelectedWebSite] = wsTemp;
                                                        ws = pathSetupPage.GetSelectedWebSite();
                                                        m_logger.Info("IIS Express root url: {0}", wsTemp.RootUrl);
                                                    }
                                                }
                                            }
                                        });

                                        // The IIS Express application host configuration is
                                        // generated under the new IIS folder from the port, the
                                        // path split, the map path and the target, and this call
                                        // runs in native IIS mode as well.
                                        Prerequirements.CreateIISExpressApplicationHostConfig(strIISDir, applicationPort, strPath, strVDirTarget2, m_strMapPath, m_strInstallTarget);

                                        try
                                        {
                                            m_ISInstaller.CreateVirtualDirectories(ws.Value.SiteID, strPath, strIISDir, strVDirTarget2, strAppPoolName);
                                            // Maps becomes a child virtual directory under the
                                            // application, for example "/WelmeRelServer/Maps"
                                            // pointing at m_strMapPath.
                                            m_ISInstaller.CreateVirtualDirectories(ws.Value.SiteID, strPath, m_strMapPath, strVDirTarget2 + "Maps", strAppPoolName);
                                        }
                                        catch (Exception ex)
                                        {
                                            m_logger.ErrorException("Error when creating IIS virtual directories", ex);
                                        }

                                        // The site is started again even when creating the virtual
                                        // directories failed, because that failure is caught and
                                        // logged above.
                                        IISUtil.GetIISInterface().StartSite(ws.Value.SiteName);
                                    }
                                    else
                                        m_logger.Error("No WebSites found");
                                }
                                catch (Exception e1)
                                {
                                    m_logger.ErrorException("InstallStep: Creating VDirs", e1);
                                    installPage.Invoke((MethodInvoker)delegate { installPage.ShowErrorDialog(e1.Message); });
                                }

                                installPage.Invoke((MethodInvoker)delegate { installPage.CurrentConfigIIS = false; installPage.CheckConfigIIS = true; });

                                

                                try
                                {
                                    m_logger.Info("Installing services");
                                    // Services are installed from the new service folder. In IIS
                                    // Express mode, the IIS Express service is uninstalled first
                                    // and installed again from the same executable, and the log
                                    // reports both results combined.
                                    m_ISInstaller.InstallService(strServiceDir);

                                    if (m_bUseIISExpress)
                                    {
                                        string strIISExpressServicePath = System.IO.Path.Combine(strServiceDir, "IISExpress.Service.exe");
                                        bool b = Privitix.Util.Service.UninstallService(strIISExpressServicePath);
                                        bool bOk = Privitix.Util.Service.InstallService(strIISExpressServicePath);
                                        m_logger.Info("IIS Express Service installed = {0}", b & bOk);
                                    }
                                }
                                catch (Exception e1)
                                {
                                    m_logger.ErrorException("InstallStep: Installing Services", e1); 
                                    installPage.Invoke((MethodInvoker)delegate { installPage.ShowErrorDialog(e1.Message); });
                                }

                                try
                                {
                                    m_logger.Info("Starting monitor service");
                                    m_ISInstaller.StartService(PrivitixServices.PrivitixMonitor);
                                }
                                catch (Exception e1)
                                {
                                    m_logger.ErrorException("InstallStep: Starting Privitix Monitor Service", e1);
                                    // The error dialog appears when there is no inner exception,
                                    // when its message is empty, or when the inner message
                                    // contains a period. Any other failure to start the monitor
                                    // service is only logged.
                                    if (!(e1.InnerException != null &&
                                        !string.IsNullOrEmpty(e1.InnerException.Message)) ||
                                        e1.InnerException.Message.Contains("."))
                                        installPage.Invoke((MethodInvoker)delegate { installPage.ShowErrorDialog(e1.Message); });
                                }

                                if (m_bUseIISExpress)
                                {
                                    try
                                    {
                                        m_logger.Info("Starting IIS Express service");
                                        m_ISInstaller.StartService(PrivitixServices.PrivitixIISExpress);
                                    }
                                    catch (Exception e1)
                                    {
                                        m_logger.ErrorException("InstallStep: Starting IIS Express Service", e1);
                                        installPage.Invoke((MethodInvoker)delegate { installPage.ShowErrorDialog(e1.Message); });
                                    }
                                }

                                // Next and Back are enabled again, StepDone is set and the done
                                // label is shown even if services failed, because those failures
                                // were already shown as dialogs.
                                installPage.Invoke((MethodInvoker)delegate
                                {
                                    installPage.GetWizard().EnableButton(WizardButtons.Next, true);
                                    installPage.GetWizard().EnableButton(WizardButtons.Back, true);
                                    installPage.StepDone = true;
                                    installPage.LabelDoneVisibility = true;
                                });
                            }
                        })).Start();

                    }
                });
                installPage.WizardNext += new WizardPageEventHandler(
                    delegate(object sender, WizardPageEventArgs wizArg)
                    {
                        // Next is refused until the worker has finished and set StepDone.
                        wizArg.Cancel = !installPage.StepDone;
                        m_logger.Info("File installer Step NEXT");
                    });
                // Back undoes the install. The move is cancelled at once, and a worker uninstalls
                // the services, removes the virtual directories and app pool, deletes the recorded
                // files, and then moves the wizard back one page itself.
                installPage.WizardBack += new WizardPageEventHandler(
                delegate(object sender, WizardPageEventArgs wizArg)
                {
                    installPage.StepDone = false;
                    installPage.ProgressbarCopyReverse = true;

                    // These handlers attach to the shared installer on each Back click, so file
                    // deletions step the reversed bar and uninstalled services clear their marks.
                    m_ISInstaller.FileDeleted += new FileOperationEventHandler(
                        delegate(object sender2, FileOperationEventArgs e)
                        {
                            installPage.Invoke((MethodInvoker)delegate { installPage.ProgressbarCopyPerformStep(); });
                        });

                    m_ISInstaller.ServiceUninstalled += new ServiceInstallerEventHandler(
                        delegate(object sender2, ServiceInstalingEventArgs e)
                        {
                            if (e.Service == PrivitixServices.PrivitixMonitor)
                            {
                                installPage.Invoke((MethodInvoker)delegate { installPage.CheckInstallingMonitorService = false; });
                            }
                            else
                            {
                                installPage.Invoke((MethodInvoker)delegate { installPage.CheckInstallingNMEAService = false; });
                            }
                        });

                    // Cancelling keeps the wizard on this page while the worker runs; the worker
                    // moves it back when done.
                    wizArg.Cancel = true;

                    System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;

                    new System.Threading.Thread(new System.Threading.ThreadStart(
                        () =>
                        {
                            installPage.Invoke((MethodInvoker)delegate { installPage.CheckStartingServices = false; });

                            try
                            {
                                // Services are uninstalled from the service folder under the new
                                // target, not the old installation's folder.
                                m_ISInstaller.UninstallService(System.IO.Path.Combine(m_strInstallTarget, "Privitix NMEA Service"));
                            }
                            catch (Exception ex)
                            {
                                m_logger.ErrorException("InstallStep: Back Click; Uninstalling Services", ex);
                            }
                            try
                            {
                                int siteId = 1;
                                // A fresh install has no registry entry yet: the first site is taken, as for an entry without a metabase path.
                                if (InstalledPrivitixAppInfo != null && InstalledPrivitixAppInfo.Value.MetabasePath != null)
                                {
                                    if (InstalledPrivitixAppInfo.Value.MetabasePath == "IISEXPRESS")
                                    {
                                        m_bUseIISExpress = IISUtil.__useIISExpress = true;
                                        siteId = 1;
                                    }
                                    else
                                        siteId = Privitix.Diagnostics.IISInfo.GetSiteID(InstalledPrivitixAppInfo.Value.MetabasePath);
                                }

                                string strSiteId = siteId.ToString();
                                IISUtil.GetIISInterface().StopSite(strSiteId);
                                // m_strVDirTarget already ends in "/", so no slash is appended
                                // before this split: "app/" gives parent "app" and remainder "/".
                                int index = m_strVDirTarget.IndexOf('/');
                                string strPath = "";
                                string strVDirTarget = m_strVDirTarget;
                                if (index != -1)
                                {
                                    strPath = m_strVDirTarget.Substring(0, index);
                                    strVDirTarget = m_strVDirTarget.Substring(index);
                                }

                                m_ISInstaller.RemoveVirtualDirectories(strSiteId,
                                    strPath, strVDirTarget);
                                Privitix.Diagnostics.IISInfo.IISVersionInfo? iisInfo = Privitix.Diagnostics.IISInfo.GetIISVersion();
                                if (iisInfo != null && iisInfo.Value.Major >= 6)
                                {
                                    bool bStat = IISUtil.GetIISInterface().DeleteAppPool("WelmeRelServer");
                                }
                                IISUtil.GetIISInterface().StartSite(strSiteId);
                            }
                            catch (Exception ex)
                            {
                                m_logger.ErrorException("InstallStep: Back Click; Removing VDirs", ex);
                            }

                            installPage.Invoke((MethodInvoker)delegate { installPage.CheckConfigIIS = false; });

                            try
                            {
                                // Back deletes only the files the install's copy wrote.
                                m_removeCopiedFiles(lstCopiedFiles);
                            }
                            catch (Exception ex)
                            {
                                m_logger.ErrorException("InstallStep: Back Click; Removing files", ex);
                            }
                            
                            // The wizard moves to the previous page, the path page, on the
                            // wizard's own thread. This runs only after every removal step above
                            // has returned.
                            installPage.Invoke((MethodInvoker)delegate { installPage.GetWizard().m_SetActivePage(installPage.GetWizard().ActivePageIndex - 1); });

                            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = true;
                        })
                    ).Start();
                });

                installPage.WizardCancel += new System.ComponentModel.CancelEventHandler(
                    delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                    {
                        m_logger.Info("File installer Step CANCEL");
                    });
                }
                    catch (Exception ex2)
                {
                    installPage.ShowErrorDialog(ex2.Message);
                }
            }

            if (WizardMode == WizardMode.Install || WizardMode == WizardMode.Upgrade)
            {
                // The completion page comes last. Activating it writes the registry entry, the
                // merged configuration files, the Add/Remove Programs entry and the Start Menu
                // shortcuts, each in its own try, so one failure does not stop the rest.
                CompletePage complete = new CompletePage();
                installWizard.Pages.Add(complete);

                complete.SetActive += new System.ComponentModel.CancelEventHandler(
                delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                {
                    m_logger.Info("Complete step ACTIVATED");
                    
                    try
                    {
                        // Uninstall and later upgrades find this install through this registry
                        // entry; m_WriteRegistryEntry sets the stored fields.
                        bool b = m_WriteRegistryEntry();
                        m_logger.Info("Writing Privitix WelmeRelServer registry Key, Success = {0}", b);
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("CompleteStep: Writing Registry Key", ex);
                        complete.ShowErrorDialog(ex.Message);
                    }
                    try
                    {
                        m_logger.Info("Writing Config files");
                        
                        // The configuration objects loaded on the welcome page and filled by the
                        // database test are saved under the new target here. This is the last use
                        // of m_wcConfig and m_serviceConfig.
                        m_saveConfigFiles(m_strInstallTarget);
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("CompleteStep: Writing Config files", ex);
                        complete.ShowErrorDialog(ex.Message);
                    }

                    // isInstaller is used only to remove an earlier Start Menu folder.
                    InstallStep isInstaller = new InstallStep();

                    

                    try
                    {
                        // The Add/Remove entry points at the uninstaller copied into the target's
                        // uninstall folder.
                        bool b = Privitix.Diagnostics.SystemInfo.CreateAddRemoveProgramSlot(INSTALL_REGISTRY_KEY, INSTALL_DISPLAY_NAME, 
                            System.IO.Path.Combine(m_strInstallTarget, "uninstall/Uninstall.exe"), "http://vendor.example");
                        
                        m_logger.Info("Write Add/Remove ProgramSlot, Success = {0}", b);
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("CompleteStep: Writing AddRemove slot", ex);
                        complete.ShowErrorDialog(ex.Message);
                    }

                    // ws may be null. Reading ws.Value then throws, and the catch builds the same
                    // URL on the local host instead.
                    Privitix.Diagnostics.IISInfo.WebSite? ws = pathSetupPage.GetSelectedWebSite();

                    try
                    {
                        // The start URL is the site's root URL, or the local host when that is
                        // empty, followed by the virtual directory with a trailing slash and then
                        // the admin page. A target of "/" has length 1 and adds nothing, giving
                        // root plus "/SiteAdmin/Index.aspx"; "app/" gives root plus
                        // "/app/SiteAdmin/Index.aspx".
                        string strStartURL = string.Format("{0}/{1}SiteAdmin/Index.aspx",
                            string.IsNullOrEmpty(ws.Value.RootUrl) ? "http://localhost" : ws.Value.RootUrl,
                            (m_strVDirTarget.Length == 1 ? "" :
                            (m_strVDirTarget.EndsWith("/")) ? m_strVDirTarget : m_strVDirTarget + "/"));

                        complete.StartURL = strStartURL;
                    }
                    catch (Exception ex2)
                    {
                        m_logger.ErrorException("Failed building siteadmin start-url??", ex2);

                        string strStartURL = string.Format("http://localhost/{0}SiteAdmin/Index.aspx",
                            (m_strVDirTarget.Length == 1 ? "" :
                            (m_strVDirTarget.EndsWith("/")) ? m_strVDirTarget : m_strVDirTarget + "/"));

                        complete.StartURL = strStartURL;
                    }

                    m_logger.Info("Setup URL = {0}", complete.StartURL);
                    string strStartMenu = Privitix.Diagnostics.Sys.GetSpecialFolderPath(Privitix.Diagnostics.Sys.CSIDL.COMMON_PROGRAMS);
                    string strStartMenuPath = System.IO.Path.Combine(strStartMenu, "WelmeRel Server");

                    // An existing Start Menu folder from an earlier install is removed first, so
                    // only the new shortcuts remain.
                    if (System.IO.Directory.Exists(strStartMenuPath))
                    {
                        try
                        {
                            isInstaller.RemoveFiles(strStartMenuPath);
                        }
                        catch (Exception ex2)
                        {
                            m_logger.ErrorException("Error while removing the previous start-menu files", ex2);
                        }
                    }

                    try
                    {
                        // The shortcuts point at the documentation, the vendor pages and forum,
                        // the uninstaller under the target, and the admin start URL built above.
                        System.IO.Directory.CreateDirectory(strStartMenuPath);
                        string strIISDir = System.IO.Path.Combine(m_strInstallTarget, "IIS");		

                        Privitix.Util.Shortcut.CreateInternetShortcut(System.IO.Path.Combine(strStartMenuPath, "WelmeRel Server Documentation"), "http://vendor.example/support/server_documents");
                        Privitix.Util.Shortcut.CreateInternetShortcut(System.IO.Path.Combine(strStartMenuPath, "vendor.example"), "http://vendor.example");
                        Privitix.Util.Shortcut.CreateInternetShortcut(System.IO.Path.Combine(strStartMenuPath, "Community support forum"), "http://forum.vendor.example/viewforum.php?f=29");
                        Privitix.Util.Shortcut.CreateShortcut(System.IO.Path.Combine(strStartMenuPath, "Uninstall WelmeRel Server"), System.IO.Path.Combine(m_strInstallTarget, "uninstall/Uninstall.exe"));
                        Privitix.Util.Shortcut.CreateInternetShortcut(System.IO.Path.Combine(strStartMenuPath, "WelmeRel Server Site Admin page"), complete.StartURL);
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("Failed to create start menu", ex);
                    }
                });

                // The page's link and the Finish button both open the start URL.
                complete.LinkClick += new EventHandler(
                    (object sender, EventArgs e) => Privitix.Diagnostics.Sys.DisplayHtmlDoc(complete.StartURL)
                    );

                complete.WizardFinish += new System.ComponentModel.CancelEventHandler(
                delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                {
                    m_logger.Info("Complete step FINISH");
                    Privitix.Diagnostics.Sys.DisplayHtmlDoc(complete.StartURL);
                });

            

                complete.WizardBack += new WizardPageEventHandler(
                    delegate(object sender, WizardPageEventArgs wizArg)
                    {
                        m_logger.Info("Complete step BACK");
                        
                    });

                complete.WizardCancel += new System.ComponentModel.CancelEventHandler(
                    delegate(object sender, System.ComponentModel.CancelEventArgs cArg)
                    {
                        m_logger.Info("Complete step CANCEL");
                    });
            }
        }

        /// <summary>
        /// Result of TestAndCreateDatabaseSetup. Only OK lets the database page move on, and
        /// NoDBName and InvalidOrProtectedDBName skip the prerequisite hints because their dialog
        /// was already shown.
        /// </summary>
        enum DBTestStatus
        {
            OK = 1,
            NoDBName = 2,
            NoODBCDriverFound = 3,
            CouldNotCreateOdbcDSN = 4,
            DSNMismatchOrNotFound = 5,
            UnsupportedAuthMode = 6,
            ErrorCreatingDB = 7,
            DBTestError = 8,
            UnknownOdbcError = 9,
            UnknownDBCreateError = 10,
            SQLServerAuthPreventsDBCreation = 11,
            ErrorTestingDB = 12,
            InvalidUserNameOrPassword = 14,
            InvalidOrProtectedDBName = 15,
            UnknownError = 33
        };
        // returns true on success
        DBTestStatus TestAndCreateDatabaseSetup(ADatabaseSetupWizardPage dbSetupPage)
        {
            // Validates the database name and builds connection details for the chosen
            // authentication mode. For mode 0 it creates or finds an ODBC DSN; for modes 0 and 1
            // it creates the database. It then runs the diagnostic tests and opens a test
            // connection, which writes the connection settings into both configuration objects.
            // Every failure shows its own dialog, and a DSN created by this call is deleted again
            // when the result is not OK.
            m_logger.Info(@"Database Setup step TEST");

            DBTestStatus dbSetupStatus = DBTestStatus.OK;

            // test dsn for success and bindings
            bool bIsDsnNew = false;
            // WOW64 is true for IIS Express on a 64-bit system. It is passed to DSN creation and
            // deletion, and it decides whether an existing DSN is mirrored.
            bool WOW64 = m_bUseIISExpress && Privitix.Diagnostics.SystemInfo.Is64BitSystem();

            // The name checks return before anything is created, and they sit outside the try that
            // owns the finally, so no DSN cleanup is needed for them.
            if (string.IsNullOrEmpty(dbSetupPage.Database))
            {
                dbSetupPage.ShowErrorDialog("Please specify a Database name");
                return dbSetupStatus = DBTestStatus.NoDBName;
            }
            else if(dbSetupPage.ValidateDatabaseName(dbSetupPage.Database) == false)
            {
                dbSetupPage.ShowErrorDialog("The Database name is invalid or protected. Please choose a different name");
                return dbSetupStatus = DBTestStatus.InvalidOrProtectedDBName;
            }

            Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo? dsnInfo = null;

            // OK, passed,  next test the settings given in the DB page, connect to DB and create database if not exists
            // strUser, strPassword, strHostname, strPort, strDriver
            if (dbSetupPage.Authentication == 1 || dbSetupPage.Authentication == 2)
            {
                // The SQL Server modes need no DSN; the details live only in memory under a fixed
                // name that no DSN call here uses. Mode 1 sets a trusted connection, and mode 2
                // uses the entered user and password.
                dsnInfo = new Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo()
                {
                    Name = "_dummy",
                    Database = dbSetupPage.Database,
                    DriverName = "SQL Server",
                    DriverPath = null,
                    Server = dbSetupPage.Hostname,
                    Port = -1,
                    UserID = dbSetupPage.Username,
                    Password = dbSetupPage.Password,
                    TrustedConnection = dbSetupPage.Authentication == 1
                };

                dbSetupStatus = DBTestStatus.OK;
            }
            else if (dbSetupPage.Authentication == 0)
            // classic ODBC using MySQL
            {
                try
                {
                    // With no ODBC driver selected, the method returns NoODBCDriverFound. On
                    // 64-bit systems the help page depends on WOW64, since IIS Express there needs
                    // both driver builds; on 32-bit systems the x86 page is shown.
                    if (dbSetupPage.OdbcDriver == null)
                    {
                        if (Privitix.Diagnostics.SystemInfo.Is64BitSystem())
                        {
                            dbSetupStatus = DBTestStatus.NoODBCDriverFound;
                            if (dbSetupPage.ShowErrorDialog("MySQL ODBC driver not installed") == DialogResult.OK)
                            {
                                if (WOW64)
                                {
                                    // messagebox
                                    m_logger.Error("IIS Express on a 64-bit system requires BOTH the 32- and 64-bit MySQL ODBC driver");
                                    Prerequirements.ShowHelpFile("MySQLOdbcDriver_mixed.html");
                                }
                                else
                                {
                                    m_logger.Error("Missing 64-bit MySQL ODBC driver");
                                    Prerequirements.ShowHelpFile("MySQLOdbcDriver_x64.html");
                                }
                            }
                        }
                        else
                        {
                            dbSetupStatus = DBTestStatus.NoODBCDriverFound;
                            if (dbSetupPage.ShowErrorDialog("MySQL ODBC driver not installed") == DialogResult.OK)
                            {
                                m_logger.Error("Missing 32-bit MySQL ODBC driver");
                                Prerequirements.ShowHelpFile("MySQLOdbcDriver_x86.html");
                            }
                        }

                        return dbSetupStatus;
                    }
                    else // we have an ODBC driver
                    {
                        // The DSN name is trimmed for the existence check and the lookup.
                        string strDsnName = dbSetupPage.DSNName.Trim();

                        // create or find the dsn
                        if (false == Privitix.Diagnostics.DatabaseInfo.OdbcDsnNameExists(strDsnName))
                        {
                            // A new system DSN is created from the page's fields. bIsDsnNew is set
                            // even when creation failed, so the finally block then tries to delete
                            // it.
                            Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo? dummy;
                            dummy = new Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo()
                            {
                                Name = dbSetupPage.DSNName,
                                Database = dbSetupPage.Database,
                                DriverName = dbSetupPage.OdbcDriver,
                                DriverPath = null,
                                Server = dbSetupPage.Hostname,
                                Port = dbSetupPage.Port,
                                UserID = dbSetupPage.Username,
                                Password = dbSetupPage.Password,
                                TrustedConnection = false
                            };

                            m_logger.Info("Trying to create DSN...");
                            if (Privitix.Diagnostics.DatabaseInfo.CreateOdbcDsn((Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo)dummy, WOW64))
                            {
                                dbSetupStatus = DBTestStatus.OK;
                            }
                            else
                            {
                                dbSetupStatus = DBTestStatus.CouldNotCreateOdbcDSN;
                            }
                            m_logger.Info("DSN Created. Status = {0}", dbSetupStatus.ToString());
                            if (dbSetupStatus != DBTestStatus.OK)
                            {
                                m_logger.Error("Could not create DSN: Name = {0}, Database = {1}, Driver = {2}, DriverPath = {3}, Port = {4}, UserId = {5}, Password = {6}, Server = {7}",
                                    new object[] { dbSetupPage.DSNName, dbSetupPage.Database, dbSetupPage.OdbcDriver, null, dbSetupPage.Port,
                                dbSetupPage.Username, "*****", dbSetupPage.Hostname });
                                dbSetupPage.ShowErrorDialog("Could not create System DSN");
                            }

                            bIsDsnNew = true;
                        }
                        else
                        {
                            // An existing DSN is used as it is, but with WOW64 it is mirrored
                            // first. A failed mirror counts as CouldNotCreateOdbcDSN.
                            if (WOW64)
                            {
                                // ? force & override, could be old version
                                if (!Privitix.Diagnostics.DatabaseInfo.MirrorDSNToWow64(strDsnName))
                                    dbSetupStatus = DBTestStatus.CouldNotCreateOdbcDSN;
                                else
                                    dbSetupStatus = DBTestStatus.OK;
                            }
                            else
                                dbSetupStatus = DBTestStatus.OK;
                        }

                        if (dbSetupStatus == DBTestStatus.OK)
                        {
                            bool dsnFound = false;

                            // Find stops at the first name that matches without regard to case,
                            // which leaves dsnFound true. With no match, dsnFound ends false, so
                            // the || below never reads DriverName of the value Find returned.
                            Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo foundDsnInfo = Privitix.Diagnostics.DatabaseInfo.GetOdbcDsnInfo().Find(
                            delegate(Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo info)
                            {
                                dsnFound = info.Name.Equals(strDsnName, StringComparison.InvariantCultureIgnoreCase);
                                return dsnFound;
                            });

                            // A DSN bound to another driver is rejected: the DSN's driver name
                            // must equal the page's driver, ignoring case.
                            if (!dsnFound || !foundDsnInfo.DriverName.Equals(dbSetupPage.OdbcDriver, StringComparison.InvariantCultureIgnoreCase))
                            {
                                dbSetupPage.ShowErrorDialog("DSN not found or bound to a different database type");
                                dbSetupStatus = DBTestStatus.DSNMismatchOrNotFound;
                            }
                            else // ok we have a dsn!
                            {
                                dsnInfo = foundDsnInfo;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception while creating or finding the DSN becomes UnknownError after
                    // its message is shown.
                    m_logger.ErrorException(e.Message, e);
                    dbSetupPage.ShowErrorDialog("Error creating DSN: " + e.Message);
                    dbSetupStatus = DBTestStatus.UnknownError;
                }
            }
            else
            {
                dbSetupStatus = DBTestStatus.UnsupportedAuthMode;
                m_logger.Error("Unsupported authentication mode");
            }

            try
            {
                // Database creation and tests run only when the earlier stage produced OK together
                // with connection details.
                if (dbSetupStatus == DBTestStatus.OK && dsnInfo != null)
                {
                    Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo info = (Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo)dsnInfo;

                    try
                    {
                        m_logger.Info("Try to create database = {0}", info.Database);
                        // Modes 0 and 1 create the database through DatabaseSetupStep. Mode 2
                        // cannot create one and accepts only a non-empty database name.
                        if (dbSetupPage.Authentication == 0 || dbSetupPage.Authentication == 1)
                        {
                            // this is the ODBC or MSSQL 
                            if (DatabaseSetupStep.CreateDatabase(info.Database, info.UserID, info.Password, info.Server, info.Port, info.DriverName, dbSetupPage.Authentication))
                            {
                                m_logger.Info("Database created");
                                dbSetupStatus = DBTestStatus.OK;
                            }
                            else
                            {
                                dbSetupStatus = DBTestStatus.ErrorCreatingDB;
                                m_logger.Error("Database not created");
                                dbSetupPage.ShowErrorDialog("Failed to create Database");
                            }
                        }
                        else if (dbSetupPage.Authentication == 2) // SQL Server auth
                        {
                            if (string.IsNullOrEmpty(info.Database))
                            {
                                dbSetupStatus = DBTestStatus.SQLServerAuthPreventsDBCreation;
                                m_logger.Error("Can not create DB in SQL Server Auth. mode. Select an existing DB.");
                                dbSetupPage.ShowErrorDialog("Please select a database. (SQL Server authentication doesn't allow creating a new database)");
                            }
                            else
                            {
                                dbSetupStatus = DBTestStatus.OK;
                            }

                        }

                        if (dbSetupStatus == DBTestStatus.OK)
                        {
                            string testStrat;
                            // The diagnostic tests run on the raw fields. Their failure text, one
                            // line per failed test, becomes the dialog message.
                            if (!m_TestDatabaseSettings(info.Database, info.UserID, info.Password, info.Server, info.Port, info.DriverName, out testStrat, dbSetupPage.Authentication))
                            {
                                dbSetupStatus = DBTestStatus.ErrorTestingDB;
                                dbSetupPage.ShowErrorDialog(testStrat);
                            }
                            else
                            {
                                dbSetupStatus = DBTestStatus.OK;
                            }
                        }

                    }
                    catch (System.Data.Odbc.OdbcException e1)
                    {
                        dbSetupStatus = DBTestStatus.UnknownOdbcError;
                        m_logger.ErrorException(e1.Message, e1);

                        bool bIsAuthError = false;
                        // For the MySQL page, a first ODBC error with native code 1045 is handled
                        // as bad credentials. If the DSN already existed, the user is pointed at
                        // editing it, and the ODBC manager opens unless the page uses WOW64.
                        if (dbSetupPage is MySQLDatabaseSetupPage)
                        {
                            // is the driver present and is this an user auth error?
                            if (e1.Errors.Count > 0 && e1.Errors[0].NativeError == 1045)
                            {
                                dbSetupStatus = DBTestStatus.InvalidUserNameOrPassword;
                                if (dbSetupPage.ShowErrorDialog("Invalid username or password") == DialogResult.OK)
                                {
                                    if (!bIsDsnNew)
                                    {
                                        Prerequirements.ShowHelpFile("EditODBCDSN.html");
                                        if (!dbSetupPage.UseWow64)
                                            Prerequirements.OpenODBCManager();
                                    }
                                }

                                bIsAuthError = true;
                            }
                        }

                        // Any other ODBC error is reported as UnknownDBCreateError with its
                        // message.
                        if (!bIsAuthError)
                        {
                            dbSetupStatus = DBTestStatus.UnknownDBCreateError;
                            m_logger.ErrorException(e1.Message, e1);
                            dbSetupPage.ShowErrorDialog("Database creation failed: " + e1.Message);
                        }
                    }
                    catch (Exception e1)
                    {
                        dbSetupStatus = DBTestStatus.UnknownDBCreateError;
                        m_logger.ErrorException(e1.Message, e1);

                        dbSetupPage.ShowErrorDialog("Database creation failed: " + e1.Message);
                    }

                    // A blank user or password in the DSN details is filled from the page before
                    // the connection test. On success, m_TestDatabase also writes the connection
                    // string into both configuration objects.
                    if (dbSetupStatus == DBTestStatus.OK)
                    {
                        // try to connect?
                        if (string.IsNullOrEmpty(info.UserID))
                        {
                            info.UserID = dbSetupPage.Username;
                        }
                        if (string.IsNullOrEmpty(info.Password))
                        {
                            info.Password = dbSetupPage.Password;
                        }

                        string strConnectionTestMessage;
                        if (!m_TestDatabase(info, out strConnectionTestMessage))
                        {
                            dbSetupStatus = DBTestStatus.DBTestError;
                        }

                        if (dbSetupStatus != DBTestStatus.OK)
                            dbSetupPage.ShowErrorDialog(strConnectionTestMessage);
                    }
                }
            }
            finally
            {
                // discard dsn if its not ok
                if (dbSetupStatus != DBTestStatus.OK || dsnInfo == null)
                {
                    // Cleanup runs for every result that is not OK or has no connection details.
                    // It deletes the DSN only when this call created it, which leaves DSNs the
                    // user made in place.
                    m_logger.Error("Failed to create and setup database");
                    if (bIsDsnNew)
                    {
                        m_logger.Info("Reverting DSN created");
                        Privitix.Diagnostics.DatabaseInfo.DeleteOdbcDsn(dbSetupPage.DSNName.Trim(), WOW64);
                    }
                }
            }
            return dbSetupStatus;
        }


        // get the proper page for the selected database type
        ADatabaseSetupWizardPage GetDatabaseSetupWizardPage(DatabaseType eDatabaseType)
        {
            // Only the MySQL page receives the WOW64 flag. Other database types give null, which
            // the selection page's PreNext checks before using the page.
            bool WOW64 = m_bUseIISExpress && Privitix.Diagnostics.SystemInfo.Is64BitSystem();

            switch (eDatabaseType)
            {
                case DatabaseType.MSSQL:
                    return new MSSQLDatabaseSetupPage();
                case DatabaseType.MySQL:
                    return new MySQLDatabaseSetupPage(WOW64);
            }
            m_logger.Error("Unsupported database type passed to wizard page factory");
            return null;
        }
        /// <summary>
        /// Tests a real connection for the DSN details. When the tests pass, it stores the database
        /// type and the connection string in both configuration objects. MySQL connects through the
        /// DSN name; SQL Server uses SqlClient with server, database and either a trusted
        /// connection or user and password.
        /// </summary>
        bool m_TestDatabase(Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo dsn, out string strMessage)
        {
            // The driver name decides the type by prefix. "SQL Server" starts with "SQL" and is
            // MSSQL; a name starting with "MySQL" does not start with "SQL", so the two cases
            // never overlap.
            bool bIsMySQL = dsn.DriverName.StartsWith("MySQL");
            bool bIsMSSQL = dsn.DriverName.StartsWith("SQL");

            System.Data.Common.DbConnectionStringBuilder connString = null;
            System.Data.IDbConnection conn = null;

            if (bIsMySQL)
            {
                connString = new System.Data.Odbc.OdbcConnectionStringBuilder();
                connString.Add("DSN", dsn.Name);
                conn = new System.Data.Odbc.OdbcConnection(connString.ConnectionString);
            }
            else if (bIsMSSQL)
            {
                connString = new System.Data.SqlClient.SqlConnectionStringBuilder();

                if (dsn.TrustedConnection)
                {
                    connString.Add("Trusted_Connection", "Yes");
                }
                else
                {
                    connString.Add("Uid", dsn.UserID);
                    connString.Add("Pwd", dsn.Password);
                }

                connString.Add("Server", dsn.Server);
                connString.Add("Database", dsn.Database);

                conn = new System.Data.SqlClient.SqlConnection(connString.ConnectionString);
            }

            // A failure returns false with the collected test messages and writes nothing into the
            // configuration objects.
            if (!m_TestDatabaseSettings(conn, out strMessage, dsn.DriverName))
            {
                m_logger.Error("Test DB settings failed, Message = {0}", strMessage);
                return false;
            }
            else
            {
                m_logger.Info("Test DB settings OK");

                string strDatabaseType = string.Empty;
                if (bIsMySQL)
                {
                    strDatabaseType = "MySQL";
                }
                else if (bIsMSSQL)
                {
                    strDatabaseType = "MSSQL";
                }

                
                m_logger.Info("Writing AddAppSetting to m_serviceConfig");
                // Both configuration objects get the same DatabaseType and ConnStr entries. The
                // connection string is the one just tested, including user and password for SQL
                // Server authentication.
                m_serviceConfig.AddAppSetting(new Privitix.IO.SettingElement("DatabaseType", strDatabaseType)); 
                m_logger.Info("Writing AddAppSetting to m_vtConfig");
                m_wcConfig.AddAppSetting(new Privitix.IO.SettingElement("DatabaseType", strDatabaseType));
                m_logger.Info("Writing ConnectionString to m_btConfig");
                m_wcConfig.AddConnectionString(new Privitix.IO.ConnectionStringElement("ConnStr", connString.ConnectionString));
                m_logger.Info("Writing ConnectionString to m_serviceConfig");
                m_serviceConfig.AddConnectionString(new Privitix.IO.ConnectionStringElement("ConnStr", connString.ConnectionString));
                
                m_logger.Info("Database selection step done Status OK = {0}", true);
                return true;
            }
        }
        #endregion WelmeRelServerSetup Methods
        #region Utility Methods

        /// <summary>
        /// Reads the product registry entry once and caches it in appInfo. A null result is not
        /// cached, so every read asks the registry again until an entry exists; once an entry is
        /// found, the same value is returned for the rest of the run.
        /// </summary>
        private System.Nullable<Privitix.Diagnostics.SystemInfo.PrivitixAppInfo> InstalledPrivitixAppInfo
        {
            get
            {
                if (appInfo != null)
                    return appInfo.Value;

                var v = Privitix.Diagnostics.SystemInfo.GetPrivitixAppInfo(REGISTRY_KEY_NAME);
                if (v != null) // stash result and return it
                {
                    appInfo = ((Privitix.Diagnostics.SystemInfo.PrivitixAppInfo)v);
                    return appInfo.Value;
                }
                else
                    return null;
            }
        }

        private WizardMode WizardMode
        {
            get { return m_wizMode; }
            set { m_wizMode = value; }
        }

        /// <summary>
        /// Runs the diagnostic tests for the given fields and collects one line per failed test. It
        /// returns true with an empty message when all tests pass, and the password is masked in
        /// the trace.
        /// </summary>
        static bool m_TestDatabaseSettings(string strDatabaseName, string strUser,
            string strPassword, string strHostname, int iPort, string strDriver, out string strMessage, int iAuthentication)
        {
            m_logger.Trace("Enter strDatabaseName = {0}, strUser = {1}, strPassword = {2}, strHostName = {3}, iPort = {4}, strDriver = {5}, iAuthentication = {6}",
                new object[] {strDatabaseName, strUser, "*****", strHostname, iPort, strDriver, iAuthentication} );
            
            bool bStatus = true;

            strMessage = string.Empty;

            System.Text.StringBuilder strmsg = new StringBuilder();

            foreach(Privitix.Diagnostics.DatabaseDiagnostics.DatabaseTestResult res
                in Privitix.Diagnostics.DatabaseDiagnostics.TestDatabaseFunctions(strDatabaseName, strUser, strPassword, strHostname, iPort, strDriver, iAuthentication))
            {
                if (!res.Success)
                {
                    m_logger.Error("DBTest error Name = {0} Message = {1}", res.TestName, res.Message);

                    strmsg.AppendLine(string.Format("Test: {0} Failed with message: {1}", res.TestName, res.Message));
                    bStatus = false;
                }
            }

            if (!bStatus)
                strMessage = strmsg.ToString();

            m_logger.Trace("Exit Status OK = {0}", bStatus);
            return bStatus;
        }

        /// <summary>
        /// Runs the same check on an existing connection object and is used by m_TestDatabase.
        /// Failed tests are collected here without being logged.
        /// </summary>
        static bool m_TestDatabaseSettings(System.Data.IDbConnection conn, out string strMessage, string strOdbcDriver)
        {
            bool bStatus = true;

            strMessage = string.Empty;

            System.Text.StringBuilder strmsg = new StringBuilder();

            foreach (Privitix.Diagnostics.DatabaseDiagnostics.DatabaseTestResult res
                in Privitix.Diagnostics.DatabaseDiagnostics.TestDatabaseFunctions(conn, strOdbcDriver))
            {
                if (!res.Success)
                {
                    bStatus = false;

                    strmsg.AppendLine(string.Format("Test: {0} Failed with message: {1}", res.TestName, res.Message));
                }
            }

            if (!bStatus)
                strMessage = strmsg.ToString();

            return bStatus;
        }

        /// <summary>
        /// Writes the product registry entry, starting from the existing entry when there is one,
        /// so fields not set here keep their values. Install path, web directory, name, version and
        /// metabase path are replaced with this run's values.
        /// </summary>
        bool m_WriteRegistryEntry()
        {
            System.Nullable<Privitix.Diagnostics.SystemInfo.PrivitixAppInfo> ainfo = Privitix.Diagnostics.SystemInfo.GetPrivitixAppInfo(REGISTRY_KEY_NAME);
            Privitix.Diagnostics.SystemInfo.PrivitixAppInfo info;
            info = new Privitix.Diagnostics.SystemInfo.PrivitixAppInfo();

            if (ainfo != null)
                info = ainfo.Value;

            info.InstallPath = m_strInstallTarget;
            // The trailing slash is dropped unless the value is the single root "/".
            // "WelmeRelServer/" is stored as "WelmeRelServer" and "/" stays "/". The uninstall and
            // upgrade paths append the slash again before splitting.
            info.WebDirectory = m_strVDirTarget.EndsWith("/") &&
                m_strVDirTarget.Length > 1 ? m_strVDirTarget.Substring(0, m_strVDirTarget.Length - 1) : m_strVDirTarget;
            info.Name = REGISTRY_KEY_NAME;
            info.RegistryKeyName = REGISTRY_KEY_NAME;
            // version may be null when the bundled version could not be read, and it is stored as
            // it is.
            info.Version = version;
            info.MetabasePath = m_strMetaBasePath;

            return Privitix.Diagnostics.SystemInfo.SetPrivitixAppInfo(info);
        }

        /// <summary>
        /// Loads both configuration templates from the product folder. When an installed entry
        /// exists, it then merges the old installation's Web.Config and service configuration into
        /// them. It is called from the welcome page's Next, before the database page adds
        /// connection settings and before the completion page saves them.
        /// </summary>
        void m_loadConfigFiles(string strInstallPath)
        {
            // install path
            string strIISInstallRoot = strInstallPath;
            string strServiceInstallRoot = strInstallPath;

            m_wcConfig = Privitix.IO.ConfigurationFileWriter.Load(System.IO.Path.Combine(strProductDirectory, strWCConfigTemplate));
            m_serviceConfig = Privitix.IO.ConfigurationFileWriter.Load(System.IO.Path.Combine(strProductDirectory, strServiceConfigTemplate));

            if (InstalledPrivitixAppInfo != null)
            {
                m_logger.Info("Found Privitix\\WelmeRelServer Registry Key");

                // Installs at or above the version threshold keep Web.Config in an IIS subfolder,
                // and older ones keep it directly under the install path. For an install at
                // "C:\S\", the newer layout reads "C:\S\IIS\Web.Config".
                if (InstalledPrivitixAppInfo.Value.Version >= new Version("1.1.0.079"))
                {
                    m_logger.Info("Version newer than 1.1.0.79... appending IIS to IIS path");
                    strIISInstallRoot = System.IO.Path.Combine(strIISInstallRoot, "IIS");
                }
                else
                {
                    m_logger.Info("Version older then 1.1.0.79");
                }

                
                m_logger.Info("IIS path = {0}", strIISInstallRoot);
                m_logger.Info("Service path = {0}", strServiceInstallRoot);
            
                // we have the old config file loaded, try to read settings from it
                Privitix.IO.ConfigurationFile wcOldCfg = Privitix.IO.ConfigurationFileWriter.Load(System.IO.Path.Combine(strIISInstallRoot, "Web.Config"));
                // The service config is always at "Privitix NMEA Service" under the install root,
                // whatever the version.
                Privitix.IO.ConfigurationFile serviceOldCfg = Privitix.IO.ConfigurationFileWriter.Load(System.IO.Path.Combine(strServiceInstallRoot, "Privitix NMEA Service\\WelmeRel.Service.exe.Config"));

                // merge
                m_wcConfig.Merge(wcOldCfg);
                m_serviceConfig.Merge(serviceOldCfg);
            }
        }

        /// <summary>
        /// Saves the merged configs under the new layout: Web.Config in IIS and the service config
        /// in "Privitix NMEA Service".
        /// </summary>
        void m_saveConfigFiles(string strInstallPath)
        {
            // The new layout always puts Web.Config under IIS, whatever layout the old
            // installation used.
            string strIISInstallRoot = System.IO.Path.Combine(strInstallPath, "IIS");
            string strServiceInstallRoot = strInstallPath;

            // save
            Privitix.IO.ConfigurationFileWriter.Save(m_wcConfig, System.IO.Path.Combine(strIISInstallRoot, "Web.Config"));
            Privitix.IO.ConfigurationFileWriter.Save(m_serviceConfig, System.IO.Path.Combine(strServiceInstallRoot, "Privitix NMEA Service\\WelmeRel.Service.exe.Config"));
        }

        /// <summary>
        /// Deletes the files an install's copy wrote and the folders under the install target that
        /// they leave empty, so that the next install copies the Deploy folder it had copied.
        /// </summary>
        void m_removeCopiedFiles(List<string> lstFiles)
        {
            // Each recorded file is deleted. Its folder and each parent are then deleted while
            // they exist, are empty and are longer than the trimmed install target. With target
            // "C:\T\" (trimmed length 4) and file "C:\T\IIS\bin\a.dll", an empty "C:\T\IIS\bin"
            // and then an empty "C:\T\IIS" are removed, and "C:\T" ends the loop.
            foreach (string strFile in lstFiles)
            {
                System.IO.File.Delete(strFile);
                for (string strDir = System.IO.Path.GetDirectoryName(strFile);
                    strDir.Length > m_strInstallTarget.TrimEnd('\\', '/').Length && System.IO.Directory.Exists(strDir) && System.IO.Directory.GetFileSystemEntries(strDir).Length == 0;
                    strDir = System.IO.Path.GetDirectoryName(strDir))
                    System.IO.Directory.Delete(strDir);
            }
        }

        #endregion
        #region WelmeRelServerSetup Methods

        /// <summary>
        /// The product payload (IIS, service, Deploy and the config templates) is expected in a
        /// WelmeRelServer folder next to the installer.
        /// </summary>
        static readonly string strProductDirectory = System.IO.Path.Combine(Application.StartupPath, @"WelmeRelServer\");

        /// <summary>
        /// Template file names inside the product folder; m_loadConfigFiles loads both.
        /// </summary>
        static readonly string strWCConfigTemplate = "wcTemplate.Config";
        static readonly string strServiceConfigTemplate = "serviceTemplate.Config";
        /// <summary>
        /// Shared NLog logger, also used by the static members and by the worker threads.
        /// </summary>
        static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loaded on the welcome page, filled with DatabaseType and ConnStr by m_TestDatabase, and
        /// saved under the target on the completion page. Both are null until the first load.
        /// </summary>
        Privitix.IO.ConfigurationFile m_wcConfig;
        Privitix.IO.ConfigurationFile m_serviceConfig;
        
        /// <summary>
        /// The wizard form, created in the constructor and run by Start. SetupPages and the welcome
        /// page add pages to it and clear them.
        /// </summary>
        WizardSheet installWizard;
        /// <summary>
        /// Bundled product version; null when it could not be read.
        /// </summary>
        Version version;

        /// <summary>
        /// Cache behind the installed-entry property, set on the first successful registry read.
        /// </summary>
        System.Nullable<Privitix.Diagnostics.SystemInfo.PrivitixAppInfo> appInfo;
        /// <summary>
        /// Mode chosen on the welcome page. SetupPages and the install worker branch on it.
        /// </summary>
        WizardMode m_wizMode;

        /// <summary>
        /// Set by the database selection page's Next: whether IIS is usable, whether ASP.NET is
        /// registered, and whether IIS Express is used. m_bUseIISExpress is also switched on by
        /// uninstall and upgrade code when the stored metabase path is the IIS Express marker.
        /// </summary>
        bool m_bIsIISComp = false;
        bool m_bIsAspNetRegistered = false;
        bool m_bUseIISExpress = false;

        /// <summary>
        /// Install target, always ending in a backslash once the path page's Next has run.
        /// </summary>
        string m_strInstallTarget = string.Empty;
        /// <summary>
        /// Virtual directory target, always ending in "/" once the path page's Next has run. It is
        /// stored in the registry without that slash unless it is "/".
        /// </summary>
        string m_strVDirTarget = string.Empty;
        /// <summary>
        /// Physical Maps folder: beside the IIS folder for a fresh install, or taken from the old
        /// Maps virtual directory on an upgrade.
        /// </summary>
        string m_strMapPath = string.Empty;
        /// <summary>
        /// Metabase path of the site chosen on the path page, written to the registry entry.
        /// </summary>
        string m_strMetaBasePath = string.Empty;

        /// <summary>
        /// IIS .NET 2 compatibility from the selection page, updated by ASP.NET registration.
        /// </summary>
        bool m_bIsIISNET2Comp = false;

        /// <summary>
        /// Keep-files choice from the path page. When true, an upgrade leaves the old IIS and
        /// service folders in place.
        /// </summary>
        bool bKeepOldInstallation = false;
        /// <summary>
        /// Identity of the created app pool, read back after creation and logged.
        /// </summary>
        string m_strAppPoolIdentity = string.Empty;

        #endregion WelmeRelServerSetup Methods

        /// <summary>
        /// Display name of the Add/Remove Programs entry, also passed to UninstallProgram for older
        /// installs.
        /// </summary>
        internal static string INSTALL_DISPLAY_NAME = "WelmeRel Server";
        /// <summary>
        /// Key of the Add/Remove Programs entry, created on completion and deleted on uninstall.
        /// </summary>
        internal static string INSTALL_REGISTRY_KEY = "WelmeRelServer";
        /// <summary>
        /// Name of the product registry entry that the installed-entry property reads and
        /// m_WriteRegistryEntry writes.
        /// </summary>
        internal static string REGISTRY_KEY_NAME= "WelmeRelServer";
    }


}
