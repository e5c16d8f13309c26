using System;
using System.Configuration.Install;
using NLog;

namespace Privitix.Util
{
    /// <summary>
    /// Installs and removes the Windows services of a service program (its Installer classes, as
    /// InstallUtil does).
    /// </summary>
    public static class Service
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Installs the services of the program; false when that failed.
        /// </summary>
        public static bool InstallService(string strExePath)
        {
            return m_Run(new string[] { strExePath });
        }

        /// <summary>
        /// Removes the services of the program; false when that failed.
        /// </summary>
        public static bool UninstallService(string strExePath)
        {
            return m_Run(new string[] { "/u", strExePath });
        }

        private static bool m_Run(string[] arrArgs)
        {
            try
            {
                ManagedInstallerClass.InstallHelper(arrArgs);
                return true;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("InstallUtil " + string.Join(" ", arrArgs) + " failed", ex);
                return false;
            }
        }
    }
}
