/*
 * Checks for and installs the server's prerequisites: the .NET runtime, IIS components or IIS
 * Express, a MySQL database and ODBC connector, MDAC and Visual C++ runtimes. Each
 * InstallMySQL/InstallODBC method opens a DownloadWindow and passes it to Download as the progress
 * view. It then chains a callback that runs StartInstaller on the fetched file and reports the
 * outcome through the CompleteEventHandler. The Is* and Verify* methods query the system
 * information helpers and return booleans, while the Show*ErrorAndHelp methods pair a message box
 * with a local HTML page from the prerequisites folder. The shared IIS component list drives
 * installation, verification and missing-feature filtering alike.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Principal;
using Microsoft.Win32;
using NLog;
using Privitix.Diagnostics;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Static class containing methods for handling dependencies
    /// </summary>
    public static class Prerequirements
    {
        #region Variables
        /// <summary>
        /// Both loggers are requested for the same class name, so NLog hands back the same named
        /// logger and their messages appear under one source.
        /// </summary>
        private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Download URLs are built by plain concatenation with the package file names, so this
        /// value must end with a slash.
        /// </summary>
        public static string BASEURL = "http://updates.example/requirements/";
        /// <summary>
        /// Relative path, resolved against the process working directory when the file is written,
        /// unlike the paths below that are anchored at Application.StartupPath.
        /// </summary>
        public static string BASEDEST = "Resources\\Prerequirements\\";
        /// <summary>
        /// Each package name is used both as the URL suffix and as the local file name, so changing
        /// it changes where the file is fetched from and where it lands.
        /// </summary>
        public static string ODBCx86 = "mysql-connector-odbc-5.3.4-win32.msi";
        public static string ODBCx64 = "mysql-connector-odbc-5.3.4-winx64.msi";

        /// <summary>
        /// Same dual role as the ODBC names: the remote file name and the local installer name are
        /// one string.
        /// </summary>
        public static string MySQLx86 = "mysql-5.5.43-win32.msi";
        public static string MySQLx64 = "mysql-5.5.43-winx64.msi";

        /// <summary>
        /// Windows feature names in the order they are processed; InstallRequiredIISComponents,
        /// VerifyAndLogRequiredIISComponents and the parameterless FilterMissingWindowsFeatures all
        /// iterate this array, so adding a name makes it required in every check.
        /// </summary>
        private static string[] m_IISComponents = new string[]
        {
            "IIS-WebServerRole",
            "IIS-WebServer",
            "IIS-WebServerManagementTools",
            "IIS-ManagementConsole",
            "IIS-ApplicationDevelopment",
            "NetFx4Extended-ASPNET45",
            "IIS-NetFxExtensibility45",
            "IIS-ASPNET45",
            "IIS-ISAPIExtensions",
            "IIS-ISAPIFilter",
            "IIS-CommonHttpFeatures",
            "IIS-DefaultDocument",
            "IIS-DirectoryBrowsing",
            "IIS-HttpErrors",
            "IIS-StaticContent",
            "IIS-HealthAndDiagnostics",
            "IIS-HttpLogging",
            "IIS-Performance",
            "IIS-HttpCompressionStatic",
            "IIS-Security",
            "IIS-BasicAuthentication",
            "IIS-RequestFiltering"
        };
        #endregion

        #region Setup of Dependancies
        /// <summary>
        /// Install MySQL 64bit
        /// </summary>
        /// <param name="complete">Callback when installation is complete</param>
        public static void InstallMySQL64(CompleteEventHandler complete)
        {
            // The window is the IDownloadView for Download; it receives the start, progress, done
            // and error calls and raises OnCancel.
            DownloadWindow downloadWindow = new DownloadWindow();
            downloadWindow.Text = "Downloading MySQL Database";

            downloadWindow.Show();

            // Download returns at once and the lambda runs when the transfer finishes, so the
            // installer only starts once the file has been written.
            Download(BASEURL + MySQLx64, BASEDEST + MySQLx64, downloadWindow, (bool bSuccess) =>
            {
                // A failed or cancelled download reports false and skips the installer entirely.
                if (!bSuccess)
                {
                    m_nlog.Error("Failed to download {0}", BASEURL + MySQLx64);
                    complete(false);
                    return;
                }

                // install mysql here
                if (!StartInstaller(BASEDEST + MySQLx64))
                {
                    // StartInstaller blocks until the installer exits, so this branch covers both
                    // launch errors and nonzero exit codes.
                    m_logger.Error("Failed to install MySQL 64bit");
                    complete(false);
                    return;
                }

                complete(true);
            });
        }

        /// <summary>
        /// Install MySQL 32bit
        /// </summary>
        /// <param name="complete">Callback when installation is complete</param>
        public static void InstallMySQL32(CompleteEventHandler complete)
        {
            // Same download-then-install flow as InstallMySQL64, using the 32-bit package name.
            DownloadWindow downloadWindow = new DownloadWindow();
            downloadWindow.Text = "Downloading MySQL Database";

            downloadWindow.Show();

            Download(BASEURL + MySQLx86, BASEDEST + MySQLx86, downloadWindow, (bool bSuccess) =>
            {
                if (!bSuccess)
                {
                    m_nlog.Error("Failed to download {0}", BASEURL + MySQLx86);
                    complete(false);
                    return;
                }

                // install mysql here
                if (!StartInstaller(BASEDEST + MySQLx86))
                {
                    m_logger.Error("Failed to install MySQL 32bit");
                    complete(false);
                    return;
                }

                complete(true);
            });
        }

        /// <summary>
        /// Install ODBC 64bit
        /// </summary>
        /// <param name="complete">Callback when installation is complete</param>
        public static void InstallODBC64(CompleteEventHandler complete)
        {
            // Same flow again for the 64-bit ODBC connector package.
            DownloadWindow downloadWindow = new DownloadWindow();
            downloadWindow.Text = "Downloading MySQL ODBC Connector";

            downloadWindow.Show();

            Download(BASEURL + ODBCx64, BASEDEST + ODBCx64, downloadWindow, (bool bSuccess) =>
            {
                if (!bSuccess)
                {
                    m_nlog.Error("Failed to download {0}", BASEURL + ODBCx64);
                    complete(false);
                    return;
                }

                if (!StartInstaller(BASEDEST + ODBCx64))
                {
                    m_logger.Error("Failed to install ODBC 64bit");
                    complete(false);
                    return;
                }

                complete(true);
            });
        }

        /// <summary>
        /// Install ODBC 32bit
        /// </summary>
        /// <param name="complete">Callback when installation is complete</param>
        public static void InstallODBC32(CompleteEventHandler complete)
        {
            // Same flow for the 32-bit ODBC connector package.
            DownloadWindow downloadWindow = new DownloadWindow();
            downloadWindow.Text = "Downloading MySQL ODBC Connector";

            downloadWindow.Show();

            Download(BASEURL + ODBCx86, BASEDEST + ODBCx86, downloadWindow, (bool bSuccess) =>
            {
                if (!bSuccess)
                {
                    m_nlog.Error("Failed to download {0}", BASEURL + ODBCx86);
                    complete(false);
                    return;
                }

                if (!StartInstaller(BASEDEST + ODBCx86))
                {
                    m_logger.Error("Failed to install ODBC 32bit");
                    complete(false);
                    return;
                }

                complete(true);
            });
        }
        #endregion

        #region Installation and Download Methods
        /// <summary>
        /// Single result callback used by the download and install chain; true means the step
        /// succeeded.
        /// </summary>
        public delegate void CompleteEventHandler(bool success);
		/// <summary>
		/// Downloads a file from a specific url to a destination.
		/// Use the IDownloadView interface is you want to provide a user interface to the progress.
		/// Calls the complete method when the download is finished.
		/// </summary>
        public static void Download(string url, string destination, IDownloadView view, CompleteEventHandler complete)
        {
            // Synchronous failures, such as a malformed URL in the Uri constructor or
            // DownloadFileAsync rejecting its arguments, land in the catch below; errors during
            // the transfer arrive through DownloadFileCompleted instead.
            try
            {
                using (WebClient client = new WebClient())
                {
                    Uri uri = new Uri(url);

                    // The last URI segment becomes the view title: for a path /requirements/x.msi
                    // the segments are "/", "requirements/" and "x.msi", so "x.msi" is shown.
                    if (view != null)
                    {
                        //Start the download view
                        if (uri.Segments.Length > 0)
                            view.Start(uri.Segments[uri.Segments.Length - 1]);
                        //Listen for cancel button
                        view.OnCancel += delegate(object sender, EventArgs e)
                        {
                            // Cancelling makes WebClient raise DownloadFileCompleted with
                            // Cancelled set, which the completion handler turns into a false
                            // result.
                            client.CancelAsync();
                        };
                    }

                    //Setup download events
                    client.DownloadFileCompleted += delegate(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
                    {
                        if (view != null)
                        {
                            // Success needs no cancellation and no error; a plain cancel has no
                            // Error, so it calls neither Done nor Error but still reports false.
                            bool bOk = !e.Cancelled && e.Error == null;
                            if(bOk)
                                view.Done(bOk);
                            else if ( e.Error != null )
                            {
                                // The exception type name is used as the log message so the full
                                // exception with its stack is recorded alongside the shorter
                                // message line.
                                m_nlog.ErrorException(e.Error.GetType().ToString(), e.Error);
                                m_nlog.Error("Download failed. Message: {0}", e.Error.Message);
                                view.Error(e.Error.Message);
                            }
                            complete(bOk);
                        }
                    };

                    //Update Progress status
                    client.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs e)
                    {
                        // Values come straight from WebClient; TotalBytesToReceive is -1 when the
                        // server sends no content length.
                        if (view != null)
                            view.UpdateStatus(e.ProgressPercentage, e.TotalBytesToReceive, e.BytesReceived);
                    };

                    //Download URL to destination
                    client.DownloadFileAsync(uri, destination);
                }
            }
            catch (Exception ex)
            {

                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Error downloading file {0}. Message = {1}", url, ex.Message);
                // The user-facing message names the URL so the file can be fetched by hand.
                if (view != null)
                    view.Error(string.Format("Could not automatically download\r\n{0}", url));

                // This failure is reported synchronously, so the callback can run before Download
                // returns, unlike the asynchronous completion path.
                complete(false);
            }
        }

        /// <summary>
        /// Start an installer and wait for it to finish
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public static bool StartInstaller(string strFile)
        {
            int iExitCode;

            try
            {
                iExitCode = -1;
                using (Process p = new Process())
                {
                    // An .msi is not an executable, so starting it by file name relies on shell
                    // execution to reach the associated Windows Installer.
                    p.StartInfo.FileName = strFile;
                    p.Start();
                    // Blocks the caller until the installer exits; a UI thread that calls this
                    // stops responding meanwhile.
                    p.WaitForExit();
                    iExitCode = p.ExitCode;
                }
                m_nlog.Info("Install file:{0} exitCode:{1}", strFile, iExitCode);
                // Only exit code 0 counts as success; every other code, including informational
                // ones, is reported as failure.
                return iExitCode == 0;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error launching installer", ex);
            }

            return false;
        }
        #region .Net Framework 4.0 Installation
        /// <summary>
        /// Relative to the working directory, so the installer is found only when the process runs
        /// from the setup folder.
        /// </summary>
        private static readonly string ms_DotNet4Installer = "Resources\\Prerequirements\\dotNetFx40_Full_setup.exe";
        
        /// <summary>
        /// Launch the .NET Framework installer
        /// </summary>
        /// <returns>true if successful, false if not</returns>
        public static bool InstallDotNet4()
        {
            try
            {
                using (Process dotNetInstall = new Process())
                {
                    dotNetInstall.StartInfo.FileName = ms_DotNet4Installer;
                    dotNetInstall.StartInfo.UseShellExecute = true;
                    dotNetInstall.Start();
                    // Waits for the installer to finish before returning.
                    dotNetInstall.WaitForExit();
                }
                // True means the installer was launched and exited, whatever its exit code; only a
                // launch exception yields false.
                return true;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error launching the .NET 4 installer", ex);
            }
            return false;
        }
        #endregion
        #region IIS Express Installation
        private static readonly string ms_IISExpressInstaller = Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources\\Prerequirements\\iisexpress.msi");
        /// <summary>
        /// Template containing the {{GGS_...}} placeholders that
        /// CreateIISExpressApplicationHostConfig fills in.
        /// </summary>
        private static readonly string ms_ApplicationHostConfigTemplate = Path.Combine(System.Windows.Forms.Application.StartupPath, "WelmeRelServer\\applicationhost_template.config");
        /// <summary>
        /// Relative to the install path; combined with strInstallPath when the generated config is
        /// saved.
        /// </summary>
        private static readonly string ms_ApplicationHostConfig = "IIS\\iisexpress_applicationhost.config";
        /// <summary>
        /// Launch the IIS Express installer
        /// </summary>
        /// <returns>true if successful, false if not</returns>
        public static bool InstallIISExpress()
        {
            try
            {
                Process iisExpressInstaller = new Process();
                iisExpressInstaller.StartInfo.FileName = ms_IISExpressInstaller;
                iisExpressInstaller.StartInfo.UseShellExecute = true;
                iisExpressInstaller.Start();
                iisExpressInstaller.WaitForExit();
                // As with the .NET installer, true reflects a completed launch and wait, not the
                // installer's exit code.
                return true;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error launching the IIS Express installer", ex);
            }
            return false;
        }

        /// <summary>
        /// Reads the whole template into memory, substitutes each placeholder by plain text
        /// replacement, then writes the result into the IIS folder under strInstallPath; any read,
        /// write or path error is logged and returns false.
        /// </summary>
        public static bool CreateIISExpressApplicationHostConfig(string strIISPath, int iPort, string strAppName, string strVirtualDirectory, string strMapPath, string strInstallPath)
        {
            try
            {
                string strXML = "";
                // Read template config
                using (TextReader template = new StreamReader(ms_ApplicationHostConfigTemplate))
                {
                    strXML = template.ReadToEnd();
                    // Root detection example: app name "" with virtual directory "/" concatenates
                    // to "/", so the site is served at the root; app "WelmeRel" with "" is not
                    // root.
                    bool rootApp = (strAppName + strVirtualDirectory == string.Empty) || (strAppName + strVirtualDirectory == "/");
                    // Replace tags with correct values...
                    strXML = strXML.Replace("{{GGS_site_default}}", rootApp ? "WelmeRelServer_disabled" : "WelmeRelServer");
                    // The default and root placeholders always receive opposite names, so exactly
                    // one of the two site entries is live and the other carries the _disabled
                    // suffix.
                    strXML = strXML.Replace("{{GGS_site_root}}", rootApp ? "WelmeRelServer" : "WelmeRelServer_disabled");
                    // Replace substitutes every occurrence, so the template may use each tag
                    // several times.
                    strXML = strXML.Replace("{{GGS_root}}", strInstallPath);
                    // At the root the application takes the fixed site name instead of strAppName.
                    strXML = strXML.Replace("{{GGS_AppName}}", rootApp ? "WelmeRelServer" : strAppName);
                    strXML = strXML.Replace("{{GGS_port}}", iPort.ToString());
                    strXML = strXML.Replace("{{GGS_Maps}}", strMapPath);
                    // Removes the template marker comment; the text must match the template
                    // exactly or it stays in the written file.
                    strXML = strXML.Replace("<!-- ** THIS IS A TEMPLATE INTENDED FOR USE DURING THE WELMEREL SERVER INSTALLATION PROCESS ** -->", "");
                }
                // Save config
                string destination = Path.Combine(strInstallPath, ms_ApplicationHostConfig);
                // StreamWriter overwrites any existing config, and the IIS folder under
                // strInstallPath must already exist or the write throws and false is returned.
                using (TextWriter target = new StreamWriter(destination))
                {
                    target.Write(strXML);
                }
                return true;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error when creating the IIS Express applicationhost.config template", ex);
            }
            return false;
        }
        #endregion
        #endregion

        #region Prerequirement Check Methods
        /// <summary>
        /// Shows the help page
        /// </summary>
        /// <param name="doc">The document to show</param>
        public static void ShowHelpFile(string doc)
        {
            string strDir = Application.StartupPath;
            try
            {
                // The document name is appended to the prerequisites folder under the startup
                // path, e.g. "MDAC.html" becomes that folder's MDAC.html.
                string doc2 = Path.Combine(strDir, "Resources\\Prerequirements\\" + doc);
                m_nlog.Info("Showing help file: {0}", doc2);
                // Checked first so a missing page gives the user a message box rather than only a
                // logged exception.
                if (!File.Exists(doc2))
                {
                    m_logger.Error("help file could not be found. {0}", doc2);
                    MessageBox.Show("Error: the help file: '" + doc2 + "' could not be found.", "WelmeRel Server Setup");
                    return;
                }

                Privitix.Diagnostics.Sys.DisplayHtmlDoc(doc2);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Error showing help file", ex);
            }            
        }

        #region IIS
        /// <summary>
        /// Determines if .NET 2.0 framework is installed
        /// </summary>
        /// <returns></returns>
        public static bool IsNET2Installed()
        {
            // Returns true on the first entry with major version 2; entries of 3.x or 4.x alone do
            // not count.
            foreach (var info in SystemInfo.GetDotNetVersions())
            {
                if (info.Version.Major == 2)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if .NET 2.0 is compatible with IIS
        /// </summary>
        /// <returns></returns>
        public static bool IsIISNet2Compatible()
        {
            // Null when no IIS is detected, which leaves only each ASP.NET entry's Valid flag to
            // decide.
            System.Nullable<IISInfo.IISVersionInfo> iis = IISInfo.GetIISVersion();
            var aspnetversions = IISInfo.GetInstalledAspNetVersions();
            foreach (var asp in aspnetversions)
            {
                // An ASP.NET entry counts when its major version is 2 or more and it is either
                // flagged Valid or IIS is version 6 or later; e.g. ASP.NET 4 under IIS 7 passes
                // even when not Valid, while 1.x never passes.
                if ((asp.Valid || (iis != null && iis.Value.Major >= 6)) && asp.Version.Major >= 2)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Installs required IIS 7 Windows Components
        /// </summary>
        /// <returns></returns>
        public static bool InstallRequiredIISComponents()
        {
            // Components already reported installed are skipped, so only missing ones are enabled.
            foreach (string strComponent in m_IISComponents)
            {
                if (!IISInfo.IsIISComponentInstalled(strComponent))
                    SystemInfo.EnableWindowsComponent(strComponent);
            }

            return true;
        }

        /// <summary>
        /// Logs and verifies required IIS 7 Windows Components are installed
        /// </summary>
        /// <returns></returns>
        public static bool VerifyAndLogRequiredIISComponents()
        {
            bool bVerified = true;
            foreach (string strComponent in m_IISComponents)
            {
                bool bInstalled = IISInfo.IsIISComponentInstalled(strComponent);
                m_logger.Info("IIS Component: {0} is {1}", strComponent, bInstalled ? "installed" : "not installed");
                // Using &= keeps the loop going after a missing component so every component gets
                // a log line, while any single missing one makes the result false.
                bVerified &= bInstalled;
            }
            return bVerified;
        }

		public static string[] FilterMissingWindowsFeatures(IEnumerable<string> requiredFeatures)
		{
			// A null listing is passed on as null, which keeps that case apart from an empty array
			// meaning nothing is missing.
			var wf = SystemInfo.GetWindowsFeatures();
			if (wf == null) return null;

			List<string> resultFeatures = new List<string>();
			foreach(string f in requiredFeatures){
				bool bInstalled = false;
				// Names absent from the listing are logged and left out of the result, so they are
				// neither counted as missing nor installed.
				if(wf.Features.TryGetValue(f, out bInstalled))
				{
					if (!bInstalled)
						resultFeatures.Add(f);
				}else{
					m_nlog.Error("Feature not found in listing? - {0}", f);
				}
			}

			// The result keeps the order of requiredFeatures.
			return resultFeatures.ToArray();
		}

		/// <summary>
		/// Convenience overload that checks the shared IIS component list.
		/// </summary>
		public static string[] FilterMissingWindowsFeatures(){

			return FilterMissingWindowsFeatures(m_IISComponents);
		}

		/// <summary>
		/// step is the 1-based count of features processed so far and total is the number to
		/// process.
		/// </summary>
		public delegate void ProgressCallback(int step, int total);
		public static void InstallMissingWindowsFeatures(ProgressCallback progress)
		{
			string[] featuresToCheck = m_IISComponents;
			string[] featuresToInstall = Prerequirements.FilterMissingWindowsFeatures(featuresToCheck);
			// No progress callback is made when features cannot be listed; an empty missing list
			// likewise produces no calls.
			if (featuresToInstall == null)
				return;
			
			List<string> failedFeatures = new List<string>();

			// Progress is reported after each attempt, so with three missing features the callback
			// gets (1,3), (2,3), (3,3); a feature that fails to enable still advances the count.
			int counter = 1;
			foreach(string f in featuresToInstall)
			{
				if(!SystemInfo.EnableWindowsComponent(f))
				{
					failedFeatures.Add(f);
				}
				progress(counter++, featuresToInstall.Length);
			}
		}

        #endregion

        #region MDAC
        /// <summary>
        /// Version compares component-wise, so any major 2 with minor 60 or higher passes, as does
        /// any major above 2.
        /// </summary>
        private static readonly Version ms_vMinMDACVersion = new Version(2, 60);

        /// <summary>
        /// Check that MDAC is sufficiently installed
        /// </summary>
        /// <returns>true if compatible, false if not</returns>
        public static bool IsMDACCompatible()
        {
            Version mdac = DatabaseInfo.GetMDACVersion();
            // A null result from GetMDACVersion is treated as not compatible.
            bool bMDACCompatible = (mdac != null && mdac >= ms_vMinMDACVersion);
            m_nlog.Info("MDAC compatible? = {0}", bMDACCompatible);
            if (!bMDACCompatible)
                m_nlog.Error("Microsoft Data Access Components (MDAC) version 2.6 or later is required");

            return bMDACCompatible;
        }

        /// <summary>
        /// Show MDAC error message and strHelpFile
        /// </summary>
        public static bool ShowMDACErrorAndHelp()
        {
            // The box offers only OK, so the help page opens once the message is dismissed with
            // OK.
            if (MessageBox.Show("Microsoft Data Access Components (MDAC) version 2.6 or later is required", "WelmeRel Server Setup") == DialogResult.OK)
            {
                ShowHelpFile("MDAC.html");
                return true;
            }
            return false;
        }
        #endregion

        #region Database
        /// <summary>
        /// Check if supported MySql is installed
        /// </summary>
        /// <returns>true if compatible, false if not</returns>
        public static bool IsMySQLCompatible()
        {
            // Use get mysql versions to locate if mysql is installed
            foreach (var answer in DatabaseInfo.GetMySqlVersions())
            {
                // Versions are matched by string prefix, so 5.5 or 5.7 pass while 8.0 does not.
                if (answer.Version.StartsWith("5"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Show MySQL error message and strHelpFile
        /// </summary>
        public static bool ShowMySQLInstalledErrorAndHelp()
        {
            if (MessageBox.Show("You need to have MySQL installed", "WelmeRel Server Setup") == DialogResult.OK)
            {
                // The help page is chosen by OS bitness so the matching package instructions are
                // shown.
                if (SystemInfo.Is64BitSystem())
                {
                    ShowHelpFile("MySQL_x64.html");
                }
                else
                {
                    ShowHelpFile("MySQL_x86.html");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if supported Microsoft SQL Server is installed
        /// </summary>
        /// <returns>true if compatible, false if not</returns>
        public static bool IsMSSQLCompatible()
        {
            // Either of the two checked SQL Server versions is enough.
            return (DatabaseInfo.IsMSSQL2005Installed() || DatabaseInfo.IsMSSQL2008Installed());
        }

        /// <summary>
        /// Show MSSQL error message and strHelpFile
        /// </summary>
        /// <returns>true if compatible, false if not</returns>
        public static bool ShowMSSQLInstalledErrorAndHelp()
        {
            if (MessageBox.Show("You need to have MS SQL Server installed", "WelmeRel Server Setup") == DialogResult.OK)
            {
                ShowHelpFile("MSSQL.html");
                return true;
            }
            return false;
        }

        public static bool OpenODBCManager()
        {
            try
            {
                // Path to odbcad32.exe
                // NOTE: assume that user is using a 64bit OS and wants to start the 64bit ODBC Manager if using a 64bit OS
                string ODBCAdmin = Path.Combine(System.Environment.SystemDirectory, "odbcad32.exe");
                m_logger.Info("Starting ODBC Manager tool found in: {0}", ODBCAdmin);

                // Launches the tool without waiting; true only means the process started.
                Process.Start(ODBCAdmin);
                return true;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Error opening ODBC Manager", ex);
            }
            return false;
        }
        #endregion

        #region VC++ Redistributable
        public static bool IsVCRedistMySQLODBCCompatible()
        {
            // The x86 2008 runtime is required on every system; the x64 2010 runtime is
            // additionally required on 64-bit systems, and on 32-bit systems the second term is
            // simply true.
            return SystemInfo.IsVC2008x86RedistInstalled()
                    && (SystemInfo.Is64BitSystem() ? SystemInfo.IsVC2010x64RedistInstalled() :
                    true);
        }

        /// <summary>
        /// Runs a bundled redistributable from the prerequisites folder under the startup path and
        /// waits for it; only exit code 0 yields true.
        /// </summary>
        private static bool m_RunVCRedist(string strExe)
        {
            // Install VC++ Redistributable 2010 SP1
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources\\Prerequirements\\", strExe);
                    p.StartInfo.Verb = "runas";
                    // Quiet install without an automatic restart, run with no visible window.
                    p.StartInfo.Arguments = "/q /norestart";
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    p.Start();
                    p.WaitForExit();
                    // Any nonzero exit code is logged with its value and results in false.
                    if (p.ExitCode == 0 /* Success */)
                    {
                        m_logger.Info("Installing {0} OK", strExe);
                        return true;
                    }
                    else
                    {
                        m_logger.Error("Installing {0} failed with exitcode: {1}", strExe, p.ExitCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Launch errors are logged as warnings and fall through to return false.
                m_logger.WarnException("Error Installing " + strExe, ex);
            }
            return false;
        }
        public static bool InstallVCppRedist2010SP1()
        {
            m_logger.Info("Installing Visual C++ Redistributable 2010 SP1");
            // OS bitness selects the x64 or x86 package name passed to m_RunVCRedist.
            return m_RunVCRedist(SystemInfo.Is64BitSystem() ? "vcredist_x64_2010_sp1.exe" : "vcredist_x86_2010_sp1.exe");
        }
        public static bool InstallVCppRedistx862010SP1()
        {
            m_logger.Info("Installing Visual C++ Redistributable x86 2010 SP1");
            // Installs the x86 package regardless of OS bitness.
            return m_RunVCRedist("vcredist_x86_2010_sp1.exe");
        }
        #endregion
        #endregion
    }
}
