/*
 * Moves the server configuration to .NET Framework 4 through a command pair. The builder packs an
 * IIS flag, a service flag and an optional application pool name as named values, and the executor
 * reads them back by the same names in DoProcessSentence. Commit first requires a Full 4.x
 * framework and no zone-blocked binaries. Then, per flag, it updates IIS (script maps through the
 * metabase for IIS 6 and older, the pool runtime through ServerManager for IIS 7 and newer) and
 * the service config file, and finally queues a delayed service restart. Failures in the checks
 * and in IIS activation surface as exceptions; restart failures are only logged.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using System.IO;
using NLog;
using WelmeRel.Online;
using WelmeRel.Online.Command;

namespace WelmeRel.Deploy.TargetFramework
{
    public class FrameworkActivatorCmdBuilder : Privitix.Nmea.FRCMD
    {
        /// <summary>
        /// Each value becomes an FRVAL sentence whose name matches a branch in
        /// FrameworkActivatorCmdExe.DoProcessSentence. The pool name is omitted when null, which
        /// makes GetApplicationPool throw if the IIS 7+ path is taken.
        /// </summary>
        public FrameworkActivatorCmdBuilder(bool bActivateService, bool bActivateIIS, string strAppPoolName)
            : base(null, "_FrameworkActivator", 0)
        {
            AddSentence(new FRVAL("ActivateIIS", bActivateIIS));
            AddSentence(new FRVAL("ActivateService", bActivateService));
            if (strAppPoolName != null)
                AddSentence(new FRVAL("ApplicationPool", strAppPoolName));
        }
    }

    [Privitix.Reflection.Loadable(Installable = true)]
    public class FrameworkActivatorCmdExe : SystemCmd
    {
        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private string m_strApplicationPool;
        private bool m_bActivateService;
        private bool m_bActivateIIS;

        public override void Begin()
        {            
            // Begin only checks that the caller holds the listed privilege; all configuration work
            // waits for Commit.
            AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Non-FRVAL sentences and unrecognised names are ignored, so a flag that never arrives
            // keeps its default of false.
            if(FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);
                if(val.IsName("ApplicationPool"))
                {
                    m_strApplicationPool = val.Value;
                }
                else if(val.IsName("ActivateIIS"))
                {
                    // FRVAL.ToValue turns the sentence text back into a bool, matching how the
                    // builder stored the flag.
                    m_bActivateIIS = (bool)FRVAL.ToValue(val.Value, typeof(bool));
                }
                else if (val.IsName("ActivateService"))
                {
                    m_bActivateService = (bool)FRVAL.ToValue(val.Value, typeof(bool));
                }
            }
        }

        public override void Commit()
        {
            m_nlog.Info("Changing configuration to enable .NET 4");

            // Both checks run before any setting is written, so a missing framework or a blocked
            // file aborts Commit with nothing changed.
            CheckInstalledFramework();
            CheckBlockedFiles();

            if (m_bActivateIIS)
            {
                m_nlog.Info("Configuring IIS");

                // ASP.NET 4 availability and IIS Express are checked first because ActivateForIIS
                // is the step here that writes IIS settings.
                CheckASPNET();
                FailIISExpress();
                // A false result means no script map or pool with the v2 runtime was found to
                // change. Commit then throws, so the service step and base.Commit are skipped.
                if (!ActivateForIIS())
                    throw new GateCmdException("Could not change IIS configuration");
            }

            if (m_bActivateService)
            {
                m_nlog.Info("Configuring Service");

                // The return value is not checked, so the restart is queued even when the config
                // file was left as it was.
                ConfigureService();
                RestartService();
            }

            base.Commit();
        }


        public override void Rollback()
        { 
        }

        public override string Name
        {
            get { return "_FrameworkActivator"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        protected void CheckInstalledFramework()
        {
            // The check passes as soon as any installed entry has major version 4 or higher and
            // Variant "Full", ignoring case. An entry with version 4 but another variant does not
            // count.
            foreach (WelmeRel.Online.License.NetFrameworkInfo info in new WelmeRel.Online.License.NetFrameworkDetection().GetInstalledVersions())
            {
                if (new Version(info.Version).Major >= 4 && String.Compare(info.Variant, "Full", true) == 0)
                    return; // OK
            }
            throw new GateCmdException("Microsoft .NET Framework 4.x is not installed");
        }

        protected void CheckBlockedFiles()
        {
            String strDir = AppDomain.CurrentDomain.BaseDirectory;
            List<String> lstFiles = new List<String>();
            // The application base directory and all its subdirectories are scanned for .dll and
            // .exe files. Sorting the full paths fixes the order of the names listed in the error.
            lstFiles.AddRange(System.IO.Directory.GetFiles(strDir, "*.dll", System.IO.SearchOption.AllDirectories));
            lstFiles.AddRange(System.IO.Directory.GetFiles(strDir, "*.exe", System.IO.SearchOption.AllDirectories));
            lstFiles.Sort();
            // Files carrying any zone marker, such as those downloaded from the internet, count as
            // blocked. Only files in the local machine zone pass.
            List<String> lstBlockedFiles = lstFiles.FindAll(file => System.Security.Policy.Zone.CreateFromUrl(file).SecurityZone != System.Security.SecurityZone.MyComputer);
            // Only bare file names go into the message; the directory is named once in front of
            // them.
            lstBlockedFiles = lstBlockedFiles.ConvertAll(file => new System.IO.FileInfo(file).Name);
            if(lstBlockedFiles.Count>0)
                throw new GateCmdException(String.Format("You need to unblock file(s): Go to Windows Explorer -> Right click on file -> Properties -> Click Unblock. If we host the server for you, please contatct support. File(s): {0}: {1}", strDir, String.Join(", ", lstBlockedFiles.ToArray())));
        }

        protected String GetApplicationPool()
        {
            // An empty name counts as unset, the same as null.
            if (String.IsNullOrEmpty(m_strApplicationPool))
                throw new InvalidOperationException("Application pool is not set.");
            return m_strApplicationPool;
        }

        protected String GetSiteLocation()
        {
            // MetabasePath is the site path that ActivateUsingDirectoryEntry opens on IIS 6 and
            // older.
            String strPath = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Privitix\\WelmeRelServer", "MetabasePath", null));
            if (String.IsNullOrEmpty(strPath))
                throw new InvalidOperationException("Could not detect WelmeRel site location");
            return strPath;
        }

        protected void FailIISExpress()
        {
            String strMetabasePath = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Privitix\\WelmeRelServer", "MetabasePath", null));
            // Any MetabasePath containing IISEXPRESS, in any case, stops activation. A missing
            // value passes, because Convert.ToString of a null object gives an empty string.
            if (strMetabasePath != null && strMetabasePath.IndexOf("IISEXPRESS", StringComparison.InvariantCultureIgnoreCase) > -1)
                throw new InvalidOperationException("Automatic activation is not supported for IIS Express. Please contact support@server-vendor.example");
        }

        protected String GetWebDir()
        {
            // WebDirectory is appended to the metabase path in ActivateUsingDirectoryEntry, with
            // "/" meaning the site root.
            String strDir = Convert.ToString(Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Privitix\\WelmeRelServer", "WebDirectory", null));
            if (String.IsNullOrEmpty(strDir))
                throw new InvalidOperationException("Could not detect WelmeRel web directory");
            return strDir;
        }

        protected int GetIISVersion()
        {
            // MajorVersion under InetStp decides the path in ActivateForIIS: 6 or lower uses the
            // metabase, 7 and up uses ServerManager.
            Object version = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\InetStp", "MajorVersion", null);
            if (version != null)
                return Convert.ToInt32(version);

            throw new InvalidOperationException("Could not detect IIS version");
        }

        protected void CheckASPNET()
        {
            // The ASP.NET 4.0.30319.0 key only has to exist; its value is not inspected.
            Object aspnet = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\ASP.NET\\4.0.30319.0", "AssemblyVersion", null);
            if (aspnet == null)
                throw new InvalidOperationException("ASP.NET 4.0 is not avalilable.");

            // ASP.NET must also be enabled in IIS. The aspnet flag must equal 1 under the IIS
            // components key or, failing that, under the setup subcomponents key.
            Object aspnetIsInstalled = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\InetStp\\Components", "aspnet", null);
            bool bInstalled = aspnetIsInstalled != null && Convert.ToInt32(aspnetIsInstalled) == 1;
            if (!bInstalled) // try another
            {
                aspnetIsInstalled = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\OC Manager\\Subcomponents", "aspnet", null);
                bInstalled = aspnetIsInstalled != null && Convert.ToInt32(aspnetIsInstalled) == 1;
            }
            if (!bInstalled)
                throw new InvalidOperationException("ASP.NET is not enabled.");
        }

        protected bool ActivateForIIS()
        {
            // Both branches turn an access denial into an InvalidOperationException with manual
            // IIS Manager steps. Other exceptions pass through unchanged.
            if (GetIISVersion() <= 6)
            {
                try
                {
                    return ActivateUsingDirectoryEntry(GetSiteLocation(), GetWebDir());
                }
                catch (UnauthorizedAccessException e)
                {
                    throw new InvalidOperationException("Cannot change IIS configuration. Please open IIS Manager -> Select WelmeRel website -> Properties -> ASP.NET -> Change the ASP.NET version to 4.0 -> Click OK. After that, continue the upgrade on this page.", e);
                }
            }
            else // IIS 7+ 
            {
                try
                {
                    return ActivateUsingServerManager(GetApplicationPool());
                }
                catch (UnauthorizedAccessException e)
                {
                    throw new InvalidOperationException("Cannot change IIS configuration. Please open IIS Manager -> Select WelmeRelServer application pool -> Basic Settings -> Select v4.0 Framework version -> Click Ok. After that, continue the upgrade on this page.", e);
                }
            }
        }

        protected bool ActivateUsingDirectoryEntry(String strMetabasePath, String strWebDir)
        {
            m_nlog.Info("Upgrading website. MetabasePath: {0}, WebDir: {1}", strMetabasePath, strWebDir);
            
            // For example, metabase path P with web dir "/" opens P itself, while web dir "App"
            // opens P/App.
            String strEntry = strMetabasePath + (strWebDir == "/" ? "" : "/" + strWebDir);
            CheckDirectoryEntry(strEntry);

            using (System.DirectoryServices.DirectoryEntry entry = new System.DirectoryServices.DirectoryEntry(strEntry))
            {
                System.DirectoryServices.PropertyValueCollection col = entry.Properties["ScriptMaps"];

                // A script map string that mentions microsoft.net (any case) and contains
                // v2.0.50727 gets that part replaced by v4.0.30319. Every other entry is copied
                // unchanged to the same index in newVals.
                object[] vals = (object[])col.Value;
                object[] newVals = new object[vals.Length];
                String strBefore = "v2.0.50727";
                String strAfter = "v4.0.30319";

                bool bChanged = false;
                for (int i = 0; i < vals.Length; i++)
                {
                    String str = vals[i] as String;
                    if (str != null && str.ToLower().Contains("microsoft.net") && str.Contains(strBefore))
                    {
                        newVals[i] = str.Replace(strBefore, strAfter);
                        bChanged = true;
                    }
                    else
                    {
                        newVals[i] = vals[i];
                    }
                }
                // When no entry matched, nothing is written and the method returns false.
                if (bChanged)
                {

                    // Recycle
                    String strAppPoolId = Convert.ToString(entry.Properties["AppPoolId"].Value);
                    if (String.IsNullOrEmpty(strAppPoolId))
                        throw new InvalidOperationException("Could not read AppPoolId property.");
                    String strAppPoolEntry = "IIS://localhost/W3SVC/AppPools/" + strAppPoolId;
                    // The pool entry is checked before CommitChanges, so a missing pool aborts
                    // before the script maps are touched.
                    CheckDirectoryEntry(strAppPoolEntry);

                    col.Value = newVals;
                    entry.CommitChanges();
                    m_nlog.Info("Website has has been upgraded.");

                    
                    using (System.DirectoryServices.DirectoryEntry appPool = new System.DirectoryServices.DirectoryEntry(strAppPoolEntry))
                    {
                        // The pool is recycled only after the script maps have been committed.
                        appPool.Invoke("Recycle");
                    }
                    m_nlog.Info("Application pool has been recycled");
                
                    return true;
                }
            }

            return false;
        }

        protected void CheckDirectoryEntry(String strEntry)
        {
            if (!System.DirectoryServices.DirectoryEntry.Exists(strEntry))
                throw new InvalidOperationException("Directory entry does not exists " + strEntry);
        }

        protected bool ActivateUsingServerManager(String strAppPoolName)
        {
            m_nlog.Info("Upgrading application pool. Name: {0}", strAppPoolName);
            
            // Only a pool whose name matches case-insensitively and whose runtime is exactly
            // "v2.0" is changed. The first such pool is committed and returns true. No match, or a
            // matching pool on another runtime, returns false.
            using (Microsoft.Web.Administration.ServerManager serverManager = Microsoft.Web.Administration.ServerManager.OpenRemote("localhost"))
            {
                foreach (Microsoft.Web.Administration.ApplicationPool pool in serverManager.ApplicationPools)
                {
                    if (String.Compare(pool.Name, strAppPoolName, true) == 0 && pool.ManagedRuntimeVersion == "v2.0")
                    {
                        pool.ManagedRuntimeVersion = "v4.0";
                        serverManager.CommitChanges();
                        m_nlog.Info("Application pool has been upgraded.");
                        return true;
                    }
                }
            }

            return false;
        }

        protected bool ConfigureService()
        {
            // When this process already runs on CLR 4 or later, nothing is written and false is
            // returned. The config file is edited only from an older runtime.
            if (Environment.Version.Major >= 4) return false; // Should be here to prevent overwriting config file (either originaly for other version, or current)

            String strFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None /* None = process level */).FilePath;

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(strFile);

            // <startup> doesn't exist on 2.0 machines
            var startup = doc.SelectSingleNode("/configuration/startup");
            // A config that already has a startup element is left alone, whatever runtime it
            // names.
            if (startup == null)
            {
                m_nlog.Info("Modifying service configuration file.");

                // The original file is copied to a .bak.net2 file beside it, replacing any earlier
                // backup. Only then is the new startup/supportedRuntime v4.0 element appended
                // under configuration and saved.
                System.IO.File.Copy(strFile, strFile + ".bak.net2", true); // Backup

                var config = doc.SelectSingleNode("/configuration");
                startup = doc.CreateElement("startup");
                config.AppendChild(startup);
                System.Xml.XmlElement supportedRuntime = doc.CreateElement("supportedRuntime");
                supportedRuntime.SetAttribute("version", "v4.0");
                startup.AppendChild(supportedRuntime);

                doc.Save(strFile);
                m_nlog.Info("Server configuration file has been saved.");
                return true;
            }
            else return false;
        }

        protected void RestartService()
        {
            // The restart runs on a thread-pool thread, so Commit returns at once. The request is
            // sent after the 5 second sleep, and any failure, including a non-Ok status, is only
            // logged.
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
            {
                System.Threading.Thread.Sleep(5000); // Give time for this process to sent back the response, i.e. this process will be restarted also
                try
                {
                    m_nlog.Info("Restart service.");
                    // The restarter is reached at the ServerAddress appSettings value of this
                    // process and asked to restart the named Windows service.
                    Privitix.Restarter.Client.RestarterClient restarterClient = new Privitix.Restarter.Client.RestarterClient(2 * 60 * 1000, System.Configuration.ConfigurationManager.AppSettings["ServerAddress"]);
                    Privitix.Restarter.Client.RestarterCommand cmd = new Privitix.Restarter.Client.RestarterCommand(Privitix.Restarter.Client.RestarterAction.Restart, Privitix.Restarter.Client.RestarterTarget.WinService, "Privitix NMEA Service", null);
                    Privitix.Restarter.Client.RestarterResponse resultPostCmd = restarterClient.SendCommand(cmd);

                    if (resultPostCmd.Status != Privitix.Restarter.Client.RestarterStatus.Ok)
                    {
                        m_nlog.Error("Could not restart the service: {0}", resultPostCmd.Status);
                    }

                }
                catch (Exception e)
                {
                    m_nlog.ErrorException("Error occured when trying to restart the service", e);
                }
            });
        }
    }
}
