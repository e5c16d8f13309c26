using System;
using System.Collections.Generic;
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
    }
}
