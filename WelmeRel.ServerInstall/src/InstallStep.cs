/*
 * Performs the steps of a server install: copying and removing files, mapping application paths
 * into IIS through the interface returned by IISUtil, and installing, uninstalling, starting and
 * stopping Windows services. Steps raise events so a caller can track progress. File events carry
 * FileOperationEventArgs, whose Cancel can halt a directory copy, and service events carry
 * ServiceInstalingEventArgs with the outcome. The m_bBreak flag is shared by CopyFile and
 * CopyDirectory and keeps the last Cancel value a FileCopyed handler set, across calls. Installing
 * removes and then reinstalls each service executable; uninstalling runs in the reverse order.
 */
using Privitix.IO;
using System;
using NLog;
using System.ServiceProcess;
using System.IO;
using System.ComponentModel;
using System.Security.AccessControl;

using Privitix.Diagnostics;
using Privitix.Sys;

namespace WelmeRel.ServerInstall
{
    public class InstallStep
    {
        private static Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised once per file copied, whether by CopyFile or through the FS callback in
        /// CopyDirectory. The handler's Cancel value is saved to m_bBreak.
        /// </summary>
        public event FileOperationEventHandler FileCopyed;
        /// <summary>
        /// Raised for each file that FS.RemoveFiles reports; Cancel on these args is never read.
        /// </summary>
        public event FileOperationEventHandler FileDeleted;

        /// <summary>
        /// For the install and uninstall events the sender is a file or service name string, while
        /// the start and stop events pass the PrivitixServices value as the sender.
        /// </summary>
        public event ServiceInstallerEventHandler ServiceInstalling;
        public event ServiceInstallerEventHandler ServiceInstalled;
        public event ServiceInstallerEventHandler ServiceUninstalling;
        public event ServiceInstallerEventHandler ServiceUninstalled;
        public event ServiceInstallerEventHandler ServiceStarting;
        public event ServiceInstallerEventHandler ServiceStarted;
        public event ServiceInstallerEventHandler ServiceStopping;
        public event ServiceInstallerEventHandler ServiceStopped;
        #region CopyDirectory
        /// <summary>
        /// Gives FS.CopyDirectory a per-file callback that wraps the outcome in
        /// FileOperationEventArgs, raises FileCopyed, and returns true to go on or false to stop.
        /// When no handler is attached, the callback returns the current m_bBreak, so a Cancel left
        /// over from an earlier copy on this instance still stops the copy.
        /// </summary>
        public void CopyDirectory(string pathSrc, string pathDst)
        {

            FS.CopyDirectory(pathSrc, pathDst,
                delegate(bool ok, string message, string src, string dst)
                {
                    FileOperationEventArgs e = new FileOperationEventArgs((ok) ? FileOperationStatus.OK : FileOperationStatus.Error, message, src, dst);

                    if (FileCopyed != null)
                    {
                        FileCopyed(this, e);
                        m_bBreak = e.Cancel;
                    }
                    return !m_bBreak;
                });
        }
        /// <summary>
        /// Starts false and is not reset when a new copy begins; only a FileCopyed handler run
        /// changes it.
        /// </summary>
        bool m_bBreak = false;
        #endregion
        #region CopyFile
        /// <summary>
        /// Copies one file and overwrites any existing destination. A copy failure does not throw:
        /// it is logged and reported to FileCopyed with Error status and the exception message.
        /// Exceptions thrown by handlers still propagate.
        /// </summary>
        public void CopyFile(string src, string dst)
        {
            FileOperationEventArgs oArgs;
            try
            {
                File.Copy(src, dst, true);
                oArgs = new FileOperationEventArgs(FileOperationStatus.OK, string.Empty, src, dst);
            }
            catch (Exception e)
            {
                m_logger.Error("Error copying file {0} to {1}", src, dst);
                m_logger.ErrorException(e.Message, e);

                oArgs = new FileOperationEventArgs(FileOperationStatus.Error, e.Message, src, dst);
            }

            if (FileCopyed != null)
            {
                FileCopyed(this, oArgs);
                // CopyFile does not act on this value; it is only stored for the CopyDirectory
                // callback to read.
                m_bBreak = oArgs.Cancel;
            }
        }
        #endregion
        #region RemoveFiles
        /// <summary>
        /// Deletes files through FS.RemoveFiles and reports each result through FileDeleted, with
        /// the file as Src and an empty Dst. The callback always returns true, so handlers cannot
        /// stop the removal.
        /// </summary>
        public void RemoveFiles(string strPathDir)
        {

            FS.RemoveFiles(strPathDir,
                delegate(bool ok, string message, string file)
                {
                    if (FileDeleted != null)
                    {
                        FileDeleted(this, new FileOperationEventArgs((ok) ? FileOperationStatus.OK : FileOperationStatus.Error, message, file, string.Empty));
                    }
                    return true;
                });
        }
        #endregion
        #region IIS Operations
        /// <summary>
        /// Maps an application path onto an IIS site. A root target sets the site's physical path,
        /// and any other target creates a virtual directory. On IIS versions below 7, ASP.NET is
        /// also registered on the metabase path, and when a pool name is given the application is
        /// assigned to that pool.
        /// </summary>
        public void CreateVirtualDirectories(string siteOrId, string strAppName, string strIISPath, string strVirtualDirectory, string strAppPool)
        {
            // Root means the app name and vdir together are empty or a single slash. For example,
            // ("", "/") is root and vdir is cleared; ("WelmeRel", "Admin") is not root and vdir
            // becomes "Admin/"; "Admin/" is left as it is. A null vdir that is not root throws at
            // EndsWith.
            bool bRoot = ((strAppName + strVirtualDirectory) == string.Empty || (strAppName + strVirtualDirectory) == "/");
            if (!strVirtualDirectory.EndsWith("/") && !bRoot)
                strVirtualDirectory += "/";
            else if (bRoot)
                strVirtualDirectory = string.Empty;

            if (bRoot)
            {
                IISUtil.GetIISInterface().SetSiteRootPath(siteOrId, strIISPath);
            }
            else
            {
                IISUtil.GetIISInterface().CreateVirtualDirectory(siteOrId, strAppName, strVirtualDirectory, strIISPath);
            }

            // The metabase path is built from the numeric site ID and, unless the target is root,
            // the app name. A siteOrId that is not numeric throws FormatException at int.Parse.
            if (IISInfo.GetIISVersion().Value.Major < 7)
            {
                int iWebsiteId = int.Parse(siteOrId);//siteOrId is always WebSiteID when installing with this method
                string strMetabasePath = IISInfo.BuildMetabasePath("localhost", iWebsiteId, bRoot ? string.Empty : strAppName);
                bool bStatus = IISInfo.InstallAspNet(strMetabasePath);
            }
            // A null pool skips the assignment; the four-argument overload always passes null.
            if (null != strAppPool)
                IISUtil.GetIISInterface().AssignVDirToAppPool(siteOrId, strAppName, strAppPool);
        }
        public void CreateVirtualDirectories(string siteOrId, string strAppName, string strIIsPath, string strVirtualDirectory)
        {
            CreateVirtualDirectories(siteOrId, strAppName, strIIsPath, strVirtualDirectory, null);
        }
        public void RemoveVirtualDirectories(string siteOrId, string strAppName, string strVirtualDirectory)
        {
            bool bRoot = ((strAppName + strVirtualDirectory) == string.Empty || (strAppName + strVirtualDirectory) == "/");
            if (!bRoot)
            {
                bool bStatus = IISUtil.GetIISInterface().DeleteVirtualDirectory(siteOrId, strAppName, strVirtualDirectory);
                m_logger.Info("Uninstalling Virtual Directory = {0}, Status = {1}", strVirtualDirectory, bStatus);
            }
            else
            {
                //for backwards compability with version 1.0 and 1.1 of WelmeRelServer,
                //remove virtual directories from website appname root instead of application root
                SystemInfo.PrivitixAppInfo? oInfo = SystemInfo.GetPrivitixAppInfo("WelmeRelServer");
                if (!oInfo.HasValue)
                {
                    m_logger.Warn("No previous WelmeRelServer info found. Skipping root vdir removal");
                    return;
                }

                if (oInfo.Value.Version <= new Version(1, 1, 0, 163))
                {
                    bool bStatusRoot = false;
                    bStatusRoot = IISUtil.GetIISInterface().DeleteVirtualDirectory(siteOrId, strAppName, "BuddyTracker");
                    m_logger.Info("Uninstalling Virtual Directory = {0}, Status = {1}", "BuddyTracker", bStatusRoot);
                    bStatusRoot = IISUtil.GetIISInterface().DeleteVirtualDirectory(siteOrId, strAppName, "VehicleTracker");
                    m_logger.Info("Uninstalling Virtual Directory = {0}, Status = {1}", "VehicleTracker", bStatusRoot);
                    bStatusRoot = IISUtil.GetIISInterface().DeleteVirtualDirectory(siteOrId, strAppName, "SiteAdmin");
                    m_logger.Info("Uninstalling Virtual Directory = {0}, Status = {1}", "SiteAdmin", bStatusRoot);
                    bStatusRoot = IISUtil.GetIISInterface().DeleteVirtualDirectory(siteOrId, strAppName, "WebServices");
                    m_logger.Info("Uninstalling Virtual Directory = {0}, Status = {1}", "WebServices", bStatusRoot);
                }
            }
        }
        #endregion
        #region NT Service Manipulation
        #region Install Service
        /// <summary>
        /// Reinstalls both services from strPath: first WelmeRel.Service.exe, then
        /// Privitix.SysMonitor.Service.exe, each uninstalled and then installed. The Uninstalling
        /// and Installing events always report true, and the Uninstalled and Installed events
        /// report that call's result. Uninstall results are only logged and do not affect the
        /// return value, which is true only when both installs succeed.
        /// </summary>
        public bool InstallService(string strPath)
        {
            m_logger.Trace("Enter Path = {0}", strPath);
            bool bStatus = false;
            bool bGGSOK = false;
            bool bSysMonOK = false;

            m_logger.Info("Uninstalling WelmeRel.Service.exe");
            if (ServiceUninstalling != null)
            {
                ServiceUninstalling("WelmeRel.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixNMEA, true));
            }

            // bStatus is reused for the SysMonitor uninstall and is only logged.
            bStatus = Privitix.Util.Service.UninstallService(Path.Combine(strPath, "WelmeRel.Service.exe"));

            if (ServiceUninstalled != null)
            {
                ServiceUninstalled("WelmeRel.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixNMEA, bStatus));
            }

            m_logger.Info("bStatus = {0}", bStatus);

            m_logger.Info("Installing WelmeRel.Service.exe");
            if (ServiceInstalling != null)
            {
                ServiceInstalling("WelmeRel.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixNMEA, true));
            }
            bGGSOK = Privitix.Util.Service.InstallService(Path.Combine(strPath, "WelmeRel.Service.exe"));
           
            if (ServiceInstalled != null)
            {
                ServiceInstalled("WelmeRel.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixNMEA, bGGSOK));
            }
            m_logger.Info("bGGSOK = {0}", bGGSOK);

            //uninstall to makre sure any leftover services are removed if for some reason uninstall did not work earlier
            m_logger.Info("Uninstalling Privitix.SysMonitor.Service.exe");
            if (ServiceUninstalling != null)
            {
                ServiceUninstalling("Privitix.SysMonitor.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixMonitor, true));
            }
            bStatus = Privitix.Util.Service.UninstallService(Path.Combine(strPath, "Privitix.SysMonitor.Service.exe"));
            if (ServiceUninstalled != null)
            {
                ServiceUninstalled("Privitix.SysMonitor.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixMonitor, bStatus));
            }
            m_logger.Info("bStatus = {0}", bStatus);

            m_logger.Info("Installing Privitix.SysMonitor.Service.exe");
            if (ServiceInstalling != null)
            {
                ServiceInstalling("Privitix.SysMonitor.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixMonitor, true));
            }
            bSysMonOK = Privitix.Util.Service.InstallService(Path.Combine(strPath, "Privitix.SysMonitor.Service.exe"));
            if (ServiceInstalled != null)
            {
                ServiceInstalled("Privitix.SysMonitor.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixMonitor, bSysMonOK));
            }
            m_logger.Info("bSysMonOK = {0}", bSysMonOK);

            m_logger.Trace("Exit = {0}", bGGSOK & bSysMonOK);
            return (bGGSOK & bSysMonOK);
        }
        #endregion
        #region UnInstall Service
        /// <summary>
        /// Removes services in the reverse order of install: SysMonitor first, then
        /// WelmeRel.Service.exe, then IISExpress.Service.exe. Only the first two raise events and
        /// count toward the return value. The IIS Express result is logged as OK or ERROR and
        /// otherwise ignored.
        /// </summary>
        public bool UninstallService(string strPath)
        {
            m_logger.Trace("Enter");

            if (ServiceUninstalling != null)
            {
                // The sender here is the name without .exe, unlike in InstallService, so handlers
                // that key on the sender see different strings for the same service.
                ServiceUninstalling("Privitix.SysMonitor.Service", new ServiceInstalingEventArgs(PrivitixServices.PrivitixMonitor, true));
            }
            bool bST = Privitix.Util.Service.UninstallService(Path.Combine(strPath, "Privitix.SysMonitor.Service.exe"));
            if (ServiceUninstalled != null)
            {
                ServiceUninstalled("Privitix.SysMonitor.Service", new ServiceInstalingEventArgs(PrivitixServices.PrivitixMonitor, bST));
            }

            if (ServiceUninstalling != null)
            {
                ServiceUninstalling("WelmeRel.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixNMEA, true));

            }

            bool bStatus = Privitix.Util.Service.UninstallService(Path.Combine(strPath, "WelmeRel.Service.exe"));

            if (ServiceUninstalled != null)
            {
                ServiceUninstalled("WelmeRel.Service.exe", new ServiceInstalingEventArgs(PrivitixServices.PrivitixNMEA, bStatus));
            }

            bool iisExpressUninstallStatus = Privitix.Util.Service.UninstallService(Path.Combine(strPath, "IISExpress.Service.exe"));

            m_logger.Info("IIS Express service uninstall state: {0}", iisExpressUninstallStatus ? "OK" : "ERROR");
            m_logger.Trace("Exit Status OK = {0}", bStatus & bST);
            return (bStatus & bST);
        }
        #endregion
        #region Start/Stop Service
        /// <summary>
        /// Maps a PrivitixServices value to the service name that ServiceController looks up; any
        /// value not listed yields an empty string.
        /// </summary>
        private string GetServiceName(PrivitixServices service)
        {
            string strRet = string.Empty;
            switch (service)
            {
                case PrivitixServices.PrivitixMonitor:
                    strRet = "Privitix.SysMonitor.Service";
                    break;
                case PrivitixServices.PrivitixNMEA:
                    strRet = "Privitix NMEA Service";
                    break;
                case PrivitixServices.PrivitixIISExpress:
                    strRet = "Privitix IISExpress Service";
                    break;
            }
            return strRet;
        }

        /// <summary>
        /// Stops the service and blocks until it reports Stopped, raising ServiceStopping before
        /// and ServiceStopped after. When the service is not running, Stop fails with Win32 error
        /// 1062, which is logged at info level and returned from quietly. Every other error is
        /// logged and rethrown.
        /// </summary>
        public void StopService(PrivitixServices service)
        {
            try
            {
                string serviceName = GetServiceName(service);
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    m_logger.Info("Stopping " + serviceName + "...");
                    if (ServiceStopping != null)
                    {
                        ServiceStopping(service, new ServiceInstalingEventArgs(service, true));
                    }
                    sc.Stop();
                    // WaitForStatus is given no timeout here, so this waits as long as the service
                    // takes to stop.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    m_logger.Info(serviceName + " stopped");
                    if (ServiceStopped != null)
                    {
                        ServiceStopped(service, new ServiceInstalingEventArgs(service, sc.Status.Equals(ServiceControllerStatus.Stopped)));
                    }
                    // The exception thrown below is not a Win32Exception, so the catch block logs
                    // it and rethrows it.
                    if (!sc.Status.Equals(ServiceControllerStatus.Stopped))
                    {
                        throw new Exception("Could not stop " + serviceName); 
                    }
                }
            }
            catch (Exception e)
            {
                // GetBaseException reaches the innermost exception, which is where a
                // Win32Exception wrapped by ServiceController's InvalidOperationException is
                // found.
                Win32Exception w32ex = e.GetBaseException() as Win32Exception;
                if ((w32ex != null) && (w32ex.NativeErrorCode == 1062))  //service not started
                {
                    //service not started, no need to rethrow.
                    m_logger.InfoException(w32ex.Message, w32ex);
                    return;
                }
                m_logger.ErrorException(e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Starts the service, polls its state every 250 ms while it is StartPending, then raises
        /// ServiceStarted with whether it ended Running. Any end state other than Running throws.
        /// Error 1056 from Start is treated as success and returns true, so the method either
        /// returns true or throws.
        /// </summary>
        public bool StartService(PrivitixServices service)
        {
            try
            {
                string serviceName = GetServiceName(service);
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    m_logger.Info("Starting " + serviceName + "...");
                    if (ServiceStarting != null)
                    {
                        ServiceStarting(service, new ServiceInstalingEventArgs(service, true));
                    }
                    sc.Start();
                    // Waits while the service is starting; one that stops again ends the wait.
                    sc.Refresh();
                    while (sc.Status == ServiceControllerStatus.StartPending)
                    {
                        System.Threading.Thread.Sleep(250);
                        sc.Refresh();
                    }
                    m_logger.Info(serviceName + " started");
                    if (ServiceStarted != null)
                    {
                        ServiceStarted(service, new ServiceInstalingEventArgs(service, sc.Status.Equals(ServiceControllerStatus.Running)));
                    }

                    // Example: a service that goes from StartPending to Stopped leaves the loop,
                    // fires ServiceStarted with false, then throws here. The catch rethrows it
                    // because it carries no Win32 error code.
                    if (!sc.Status.Equals(ServiceControllerStatus.Running))
                    {
                        throw new Exception("Could not start " + serviceName); 
                    }

                    return sc.Status.Equals(ServiceControllerStatus.Running);
                }

            }
            catch (Exception e)
            {
                Win32Exception w32ex = e.GetBaseException() as Win32Exception;
                if ((w32ex != null) && (w32ex.NativeErrorCode == 1056))  //service already running
                {
                    m_logger.InfoException(w32ex.Message, w32ex);
                    return true;
                }
                m_logger.ErrorException(e.Message, e);
                throw;
            }
        }
        #endregion
        #endregion
    }
}
