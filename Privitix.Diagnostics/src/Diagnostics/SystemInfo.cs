using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using NLog;

namespace Privitix.Diagnostics
{
    /// <summary>
    /// Facts about the machine the installer runs on, read from the environment and the registry.
    /// </summary>
    public static class SystemInfo
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Build of the .NET 4 entry that carries the 64-bit runtime folder in Path.
        /// </summary>
        public const int BUILD_64BIT_PATH = -100;
        /// <summary>
        /// Build of the .NET 4 entry that carries the 32-bit runtime folder in Path.
        /// </summary>
        public const int BUILD_32BIT_PATH = -200;

        /// <summary>
        /// An installed .NET Framework version. Path is its install folder where known.
        /// </summary>
        public struct DotNetVersion
        {
            public Version Version;
            public int Build;
            public string Path;
        }

        public static bool Is64BitSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// The installed .NET 4 (full profile) from the registry: one entry for each registry view
        /// that has it, the 64-bit view with Build BUILD_64BIT_PATH and the 32-bit view with
        /// BUILD_32BIT_PATH, each with that view's runtime folder in Path. Empty when .NET 4 is
        /// not installed.
        /// </summary>
        public static IList<DotNetVersion> GetDotNet4Versions()
        {
            List<DotNetVersion> lstVersions = new List<DotNetVersion>();
            if (Is64BitSystem())
                m_AddDotNet4Version(lstVersions, RegistryView.Registry64, BUILD_64BIT_PATH);
            m_AddDotNet4Version(lstVersions, RegistryView.Registry32, BUILD_32BIT_PATH);
            return lstVersions;
        }

        private static void m_AddDotNet4Version(List<DotNetVersion> lstVersions, RegistryView view, int iBuild)
        {
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    if (key == null)
                        return;
                    string strVersion = key.GetValue("Version") as string;
                    string strInstallPath = key.GetValue("InstallPath") as string;
                    if (strVersion == null)
                        return;

                    DotNetVersion version = new DotNetVersion();
                    version.Version = new Version(strVersion);
                    version.Build = iBuild;
                    version.Path = strInstallPath;
                    lstVersions.Add(version);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Could not read the .NET 4 version from the registry view " + view, ex);
            }
        }
            #region Installer (078): installed product, .NET, Windows features, Add/Remove Programs

        /// <summary>
        /// Registry key (under HKLM) that holds one key per installed Privitix product.
        /// </summary>
        public const string PRIVITIX_REGISTRY_KEY = @"SOFTWARE\Privitix";

        private const string UNINSTALL_REGISTRY_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Release value of the .NET 4 entry from .NET 4.6 on.
        /// </summary>
        private const int NET46_RELEASE = 393295;

        /// <summary>
        /// An installed product as the installer records it under HKLM\SOFTWARE\Privitix\&lt;RegistryKeyName&gt;.
        /// </summary>
        public struct PrivitixAppInfo
        {
            public string Name;
            public string RegistryKeyName;
            public Version Version;
            public string InstallPath;
            public string WebDirectory;
            public string MetabasePath;
        }

        /// <summary>
        /// The Windows optional features by name, true where enabled.
        /// </summary>
        public class WindowsFeatureList
        {
            public Dictionary<string, bool> Features = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The product recorded under HKLM\SOFTWARE\Privitix\strKeyName, or null when there is none.
        /// </summary>
        public static PrivitixAppInfo? GetPrivitixAppInfo(string strKeyName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PRIVITIX_REGISTRY_KEY + @"\" + strKeyName))
            {
                if (key == null)
                    return null;

                PrivitixAppInfo info = new PrivitixAppInfo();
                info.RegistryKeyName = strKeyName;
                info.Name = key.GetValue("Name") as string;
                string strVersion = key.GetValue("Version") as string;
                info.Version = string.IsNullOrEmpty(strVersion) ? null : new Version(strVersion);
                info.InstallPath = key.GetValue("InstallPath") as string;
                info.WebDirectory = key.GetValue("WebDirectory") as string;
                info.MetabasePath = key.GetValue("MetabasePath") as string;
                return info;
            }
        }

        /// <summary>
        /// Writes the product under HKLM\SOFTWARE\Privitix\info.RegistryKeyName; false when it could not be
        /// written.
        /// </summary>
        public static bool SetPrivitixAppInfo(PrivitixAppInfo info)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PRIVITIX_REGISTRY_KEY + @"\" + info.RegistryKeyName))
                {
                    key.SetValue("Name", info.Name ?? "");
                    key.SetValue("Version", info.Version == null ? "" : info.Version.ToString());
                    key.SetValue("InstallPath", info.InstallPath ?? "");
                    key.SetValue("WebDirectory", info.WebDirectory ?? "");
                    if (info.MetabasePath != null)
                        key.SetValue("MetabasePath", info.MetabasePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Could not write the registry entry of " + info.RegistryKeyName, ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes HKLM\SOFTWARE\Privitix\strKeyName with its subkeys; false when it does not exist.
        /// </summary>
        public static bool DeletePrivitixRegistryKey(string strKeyName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PRIVITIX_REGISTRY_KEY, true))
            {
                if (key == null || Array.FindIndex(key.GetSubKeyNames(), s => string.Equals(s, strKeyName, StringComparison.OrdinalIgnoreCase)) == -1)
                    return false;
                key.DeleteSubKeyTree(strKeyName);
                return true;
            }
        }

        /// <summary>
        /// The installed .NET Framework versions from the registry (NET Framework Setup\NDP): one entry per
        /// version key that is installed, v4 from its Full profile.
        /// </summary>
        public static IList<DotNetVersion> GetDotNetVersions()
        {
            List<DotNetVersion> lstVersions = new List<DotNetVersion>();
            using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
            {
                if (ndp == null)
                    return lstVersions;

                foreach (string strName in ndp.GetSubKeyNames())
                {
                    if (!strName.StartsWith("v"))
                        continue;
                    using (RegistryKey key = ndp.OpenSubKey(strName == "v4" ? @"v4\Full" : strName))
                    {
                        if (key == null)
                            continue;
                        object objInstall = key.GetValue("Install");
                        string strVersion = key.GetValue("Version") as string;
                        if (strVersion == null || (objInstall != null && Convert.ToInt32(objInstall) != 1))
                            continue;

                        DotNetVersion version = new DotNetVersion();
                        version.Version = new Version(strVersion);
                        object objSP = key.GetValue("SP");
                        version.Build = objSP == null ? 0 : Convert.ToInt32(objSP);
                        version.Path = key.GetValue("InstallPath") as string;
                        lstVersions.Add(version);
                    }
                }
            }
            return lstVersions;
        }

        /// <summary>
        /// True when .NET 4.6 or later is installed (Release of the .NET 4 entry), or when the runtime this
        /// program runs on has the 4.6 class library (System.AppContext).
        /// </summary>
        public static bool IsNET46Compatible()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    object objRelease = key == null ? null : key.GetValue("Release");
                    if (objRelease != null && Convert.ToInt32(objRelease) >= NET46_RELEASE)
                        return true;
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Could not read the .NET 4 release from the registry", ex);
            }
            return typeof(object).Assembly.GetType("System.AppContext") != null;
        }

        /// <summary>
        /// The version of the running installer program.
        /// </summary>
        public static string GetWelmeRelServerInstallerVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// True on a server edition of Windows (InstallationType "Server" or a product name with "Server").
        /// </summary>
        public static bool IsWindowsServerInstalled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (key == null)
                    return false;
                string strType = key.GetValue("InstallationType") as string;
                string strProduct = key.GetValue("ProductName") as string;
                return (strType != null && strType.StartsWith("Server", StringComparison.InvariantCultureIgnoreCase))
                    || (strProduct != null && strProduct.IndexOf("Server", StringComparison.InvariantCultureIgnoreCase) != -1);
            }
        }

        private static string m_DismPath
        {
            get { return Path.Combine(Environment.SystemDirectory, "dism.exe"); }
        }

        /// <summary>
        /// True when DISM (the Windows feature tool) is there.
        /// </summary>
        public static bool IsDISMAvailable()
        {
            return File.Exists(m_DismPath);
        }

        /// <summary>
        /// Runs DISM and returns its exit code (-1 when it could not be started) and output.
        /// </summary>
        private static int m_RunDism(string strArguments, out string strOutput)
        {
            strOutput = null;
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = m_DismPath;
                    p.StartInfo.Arguments = strArguments;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.Start();
                    strOutput = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Could not run dism " + strArguments, ex);
                return -1;
            }
        }

        /// <summary>
        /// The Windows optional features and their state (DISM /Get-Features), or null when they could not
        /// be read.
        /// </summary>
        public static WindowsFeatureList GetWindowsFeatures()
        {
            string strOutput;
            if (m_RunDism("/Online /English /Get-Features /Format:Table", out strOutput) != 0 || strOutput == null)
                return null;

            WindowsFeatureList list = new WindowsFeatureList();
            foreach (Match m in Regex.Matches(strOutput, @"^\s*(\S+)\s*\|\s*(Enabled|Disabled|Enable Pending|Disable Pending|Disabled with Payload Removed)\s*$", RegexOptions.Multiline))
            {
                list.Features[m.Groups[1].Value] = m.Groups[2].Value == "Enabled" || m.Groups[2].Value == "Enable Pending";
            }
            return list;
        }

        /// <summary>
        /// Enables a Windows optional feature (and the features it needs) with DISM; true on success,
        /// also when a restart is required.
        /// </summary>
        public static bool EnableWindowsComponent(string strFeature)
        {
            string strOutput;
            int iExitCode = m_RunDism("/Online /NoRestart /Enable-Feature /All /FeatureName:" + strFeature, out strOutput);
            m_nlog.Info("Enable Windows feature {0}: exit code {1}", strFeature, iExitCode);
            // 3010: done, restart required
            return iExitCode == 0 || iExitCode == 3010;
        }

        /// <summary>
        /// True when an installed program's Add/Remove Programs name starts with the text (32- and 64-bit
        /// views).
        /// </summary>
        private static bool m_IsProgramInstalled(string strDisplayNamePrefix)
        {
            foreach (RegistryView view in new RegistryView[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                try
                {
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey uninstall = hklm.OpenSubKey(UNINSTALL_REGISTRY_KEY))
                    {
                        if (uninstall == null)
                            continue;
                        foreach (string strSubKey in uninstall.GetSubKeyNames())
                        {
                            using (RegistryKey key = uninstall.OpenSubKey(strSubKey))
                            {
                                string strName = key == null ? null : key.GetValue("DisplayName") as string;
                                if (strName != null && strName.StartsWith(strDisplayNamePrefix, StringComparison.InvariantCultureIgnoreCase))
                                    return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException("Could not read the installed programs of the registry view " + view, ex);
                }
            }
            return false;
        }

        public static bool IsVC2008x86RedistInstalled()
        {
            return m_IsProgramInstalled("Microsoft Visual C++ 2008 Redistributable - x86");
        }

        public static bool IsVC2010x64RedistInstalled()
        {
            return m_IsProgramInstalled("Microsoft Visual C++ 2010  x64 Redistributable")
                || m_IsProgramInstalled("Microsoft Visual C++ 2010 x64 Redistributable");
        }

        /// <summary>
        /// Adds the product to Add/Remove Programs (HKLM\...\Uninstall\strKey).
        /// </summary>
        public static bool CreateAddRemoveProgramSlot(string strKey, string strDisplayName, string strUninstallString, string strUrlInfoAbout)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UNINSTALL_REGISTRY_KEY + @"\" + strKey))
            {
                if (key == null)
                    return false;
                key.SetValue("DisplayName", strDisplayName);
                key.SetValue("UninstallString", strUninstallString);
                key.SetValue("URLInfoAbout", strUrlInfoAbout);
                key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                return true;
            }
        }

        /// <summary>
        /// Removes the product from Add/Remove Programs; false when it is not there.
        /// </summary>
        public static bool DeleteAddRemoveProgramSlot(string strKey)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UNINSTALL_REGISTRY_KEY, true))
            {
                if (key == null || Array.FindIndex(key.GetSubKeyNames(), s => string.Equals(s, strKey, StringComparison.OrdinalIgnoreCase)) == -1)
                    return false;
                key.DeleteSubKeyTree(strKey);
                return true;
            }
        }

        /// <summary>
        /// Runs the uninstaller of the Add/Remove Programs entry with this name (32- and 64-bit views) and
        /// waits for it; false when there is no such entry.
        /// </summary>
        public static bool UninstallProgram(string strDisplayName)
        {
            foreach (RegistryView view in new RegistryView[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey uninstall = hklm.OpenSubKey(UNINSTALL_REGISTRY_KEY))
                {
                    if (uninstall == null)
                        continue;
                    foreach (string strSubKey in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey key = uninstall.OpenSubKey(strSubKey))
                        {
                            if (key == null || !string.Equals(key.GetValue("DisplayName") as string, strDisplayName, StringComparison.InvariantCultureIgnoreCase))
                                continue;
                            string strUninstall = key.GetValue("UninstallString") as string;
                            if (string.IsNullOrEmpty(strUninstall))
                                return false;

                            // The command is the (possibly quoted) program followed by its arguments.
                            string strFile = strUninstall, strArgs = "";
                            if (strUninstall.StartsWith("\""))
                            {
                                int iEnd = strUninstall.IndexOf('"', 1);
                                strFile = strUninstall.Substring(1, iEnd - 1);
                                strArgs = strUninstall.Substring(iEnd + 1).Trim();
                            }
                            else if (strUninstall.IndexOf(' ') != -1 && !File.Exists(strUninstall))
                            {
                                int iSpace = strUninstall.IndexOf(' ');
                                strFile = strUninstall.Substring(0, iSpace);
                                strArgs = strUninstall.Substring(iSpace + 1);
                            }
                            m_nlog.Info("Running uninstaller {0} {1}", strFile, strArgs);
                            using (Process p = Process.Start(strFile, strArgs))
                            {
                                p.WaitForExit();
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
