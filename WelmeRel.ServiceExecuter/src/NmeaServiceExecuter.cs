using WelmeRel.Online;
using NLog;
using System;
using System.Reflection;
using System.Text;

namespace WelmeRel.ServiceExecuter
{
    /// <summary>
    /// Main class of the executer.
    /// Executes the NmeaService
    /// </summary>
    public class NmeaServiceExecuter
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private GateApplication m_application;

        /// <summary>
        /// Ctor
        /// </summary>
        public NmeaServiceExecuter()
        {
            m_nlog.Info("Constructor of NmeaServiceExecuter");
        }

        /// <summary>
        /// Does the job of OnStart in the Windows service
        /// </summary>
        public void OnStart(string[] args)
        {
            // Only assemblies already loaded when OnStart runs are listed; any loaded later by the
            // application are not in this log.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Loaded assemblies at NmeaService OnStart");
            foreach (Assembly assembly in assemblies)
                builder.AppendLine(assembly.ToString());

            m_nlog.Info(builder.ToString());

            // The application is a shared singleton, so the same instance is kept here for OnStop
            // to stop.
            m_application = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
            m_application.Start();
        }

        /// <summary>
        /// Does the job of OnStop in the Windows service
        /// </summary>
        public void OnStop()
        {
            // OnStop relies on OnStart having run first; without it m_application is null and this
            // call throws.
            m_application.Stop();
        }
    }
}
