using System;
using System.IO;
using System.Reflection;
using NLog;

namespace Privitix.Diagnostics
{
    /// <summary>
    /// Version facts of the product files the installer carries.
    /// </summary>
    public static class DllInfo
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The product in a payload or installation folder, by the version of its server core
        /// (WelmeRel.Online.dll in "Privitix NMEA Service", else in IIS\bin); null when neither is there
        /// or the file can not be read.
        /// </summary>
        public static SystemInfo.PrivitixAppInfo? GetWelmeRelServerDllVersion(string strProductDirectory)
        {
            foreach (string strFolder in new string[] { "Privitix NMEA Service", Path.Combine("IIS", "bin") })
            {
                string strDll = Path.Combine(Path.Combine(strProductDirectory, strFolder), "WelmeRel.Online.dll");
                if (!File.Exists(strDll))
                    continue;
                try
                {
                    SystemInfo.PrivitixAppInfo info = new SystemInfo.PrivitixAppInfo();
                    info.Name = "WelmeRelServer";
                    info.Version = AssemblyName.GetAssemblyName(strDll).Version;
                    info.InstallPath = strProductDirectory;
                    return info;
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException("Could not read the version of " + strDll, ex);
                }
            }
            return null;
        }
    }
}
