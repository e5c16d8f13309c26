/*
 * Detects, once per application domain, whether the crash plugin assembly can be loaded, and
 * exposes the answer as CrashInstalled, which the crash command checks before running.
 */
using WelmeRel.Crash;
using System;

using Privitix.Reflection;
using Privitix.DAO;
using NLog;


namespace WelmeRel.ATrack.Crash
{
    public class CrashPluginServices
    {
        private static NLog.Logger m_nlog;

        static CrashPluginServices()
        {
            m_nlog = LogManager.GetCurrentClassLogger();
            try
            {
                System.Reflection.Assembly assembly = AssemblyLoader.GetAssemblyLoader().Load("WelmeRel.Crash");
                CrashInstalled = true;
            }
            catch (Exception ex)
            {
                // A load failure of any kind turns the crash feature off instead of propagating,
                // and is logged at info level.
                CrashInstalled = false;
                m_nlog.Info("ATrack Crash feature disabled. Could not load the Crash plugin.");
                m_nlog.InfoException(ex.GetType().FullName, ex);
            }
        }

        public readonly static bool CrashInstalled;

        #region Constructors

        public CrashPluginServices()
        {
        }

        #endregion
    }
}
