using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NLog;
using Privitix.Sys;
using Privitix.Diagnostics;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Static class that contains utility methods for determining
    /// IIS Interface
    /// </summary>
    public static class IISUtil
    {
        #region Variables
        /// <summary>
        /// Logger for this class; every outcome of interface detection and loading is reported
        /// here.
        /// </summary>
        private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cached interface. Once it is non-null, GetIISInterface returns it without detecting
        /// again.
        /// </summary>
        private static IIS ms_IISInterface = null;
        /// <summary>
        /// Read only while nothing is cached, so it must be set before the first successful
        /// GetIISInterface call to have any effect.
        /// </summary>
        public static bool __useIISExpress = false;
        #endregion

        /// <summary>
        /// Loads the IIS7 .NET interface from a specific DLL
        /// </summary>
        public static IIS LoadIIS7Interface()
        {
            // Loads the type by reflection from Resources under the startup folder. A missing
            // file, missing type (GetType gives null, so CreateInstance throws) or failed cast is
            // logged and yields null.
            try
            {
                string strIIS7DllPath = Path.Combine(Application.StartupPath, "Resources\\Privitix.IIS7.dll");
                m_nlog.Info("Loading IIS7 interface from DLL: {0}", strIIS7DllPath);

                Assembly dllIIS = Assembly.LoadFrom(strIIS7DllPath);
                var typeIIS7 = dllIIS.GetType("Privitix.Sys.IIS7");

                IIS iis = null;
                object obj = Activator.CreateInstance(typeIIS7);
                if (obj != null)
                {
                    iis = (IIS)obj;
                    m_nlog.Info("Native IIS7 mode supported");
                }
                else
                {
                    m_nlog.Error("Native IIS7 mode failed to load");
                }
                return iis;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Error during IIS7 dynamic dll loading", ex);
            }
            return null;
        }

        /// <summary>
        /// Determines the IIS Version on the system, and appropriate 
        /// IIS Interface to use
        /// </summary>
        /// <returns></returns>
        public static IIS GetIISInterface()
        {
            // A null result is never cached, so after a failed detection every call runs detection
            // again.
            if (ms_IISInterface != null)
                return ms_IISInterface;

            // only use regular IIS Express interface if override mode is set.
            if (__useIISExpress)
            {
                ms_IISInterface = new IISExpressInterfaceImpl();
                return ms_IISInterface;
            }

            // Null means neither IIS nor IIS Express was found.
            System.Nullable<IISInfo.IISVersionInfo> iisInfo = IISInfo.GetIISVersion();
            // if nothing is returned, neither IIS nor IIS Express are installed
            if (iisInfo == null)
            {
                m_nlog.Error("No IIS version detected. Either install or use IIS Express");
                return null;
            }

            m_nlog.Info("IIS Version \"{0}\" installed", Sys.Repr(iisInfo.Value));                       
            // Logged for diagnosis only; it does not influence which interface is chosen.
            bool bIISMetabaseConfigCompInstalled = IISInfo.IsIIS7MetabaseAndConfigurationCompatibilityInstalled();
            m_nlog.Info("IsIIS7MetabaseConfigComp = {0}", bIISMetabaseConfigCompInstalled);

            // use the native IIS7 interface for IIS versions above 6
            if (iisInfo.Value.Major > 6)
            {
                var iis = LoadIIS7Interface();
                if (iis != null)
                {
                    m_nlog.Info("Native IIS7 interface loaded OK");
                }
                else
                {
                    m_nlog.Error("Native IIS7 interface failed to load");
                }
                ms_IISInterface = iis;
            }
            else
            {
                ms_IISInterface = new IIS6();
            }

            return ms_IISInterface;
        }
    }
}
