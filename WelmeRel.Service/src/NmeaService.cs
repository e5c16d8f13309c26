/*
 * Runs as a Windows service that, on start, logs the loaded assemblies, runs the bootstrap
 * operations, then creates and starts an executer and forwards the stop request to it. A bootstrap
 * failure is only logged, so startup carries on to the executer. A failure in the executer's start
 * is logged and rethrown. The constructor hooks an AssemblyResolve handler that the runtime calls
 * when it cannot bind a referenced assembly. For names with a binding in the service
 * configuration, the handler loads the DLL of that name from the service's base directory.
 */
using System;
using System.Reflection;
using System.Text;
using System.ServiceProcess;
using WelmeRel.ServiceExecuter;
using Privitix.ServiceBootstrap;
using NLog;

namespace WelmeRel.Service
{
    public class NmeaService : ServiceBase
    {
        #region Class variables

        /// <summary>
        /// Shared by OnStart and OnStop. It is created only when still null, so a second OnStart
        /// reuses the existing instance.
        /// </summary>
        private NmeaServiceExecuter m_nmeaServiceExecuter = null;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Static, so every instance of the service writes through the same logger.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of NmeaService.
        /// Performs initialization and hooks up assembly resolution.
        /// </summary>
        public NmeaService()
        {
            InitializeComponent();
            // The handler is never detached in this class, so every later failed binding in the
            // app domain goes through it, including failures during bootstrap and executer
            // startup.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        #endregion
        #region Service-specific methods

        /// <summary>
        /// Called when the service starts.
        /// </summary>
        /// <param name="args">Command line arguments to the service</param>
        protected override void OnStart(string[] args)
        {
            m_nlog.Info("NmeaService enter");

            // Writes one log entry with one line per assembly, showing which assembly versions
            // were already bound when the service started.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Loaded assemblies at NmeaService OnStart");
            foreach (Assembly a in assemblies)
            {
                sb.AppendLine(a.ToString());
            }

            m_nlog.Info(sb.ToString());

            // Swallowed after logging, so the executer is still created and started even if
            // bootstrap failed.
            try
            {
                m_nlog.Info("Executing Bootstrap operations");
                Bootstrap bootstrap = new Bootstrap();
                bootstrap.ExecuteBootStrapOperations();
            }
            catch (Exception ex)
            {
                // Logs the full exception with its type name as the message, then the message and
                // only the first level of the inner exception.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Failed to run ExecuteBootStrapOperations: {0}", ex.Message);
                if (ex.InnerException != null)
                {
                    m_nlog.Error("InnerException: {0}", ex.InnerException.Message);
                }
            }


            if (m_nmeaServiceExecuter == null)
            {
                m_nlog.Info("Creating new NmeaServiceExecuter");
                m_nmeaServiceExecuter = new NmeaServiceExecuter();
                m_nlog.Info("Created new NmeaServiceExecuter");
            }

            // Exceptions are logged and rethrown so the service manager sees that the
            // executer failed to start.
            try
            {
                m_nlog.Info("Starting NmeaServiceExecuter");
                m_nmeaServiceExecuter.OnStart(args);
                m_nlog.Info("NmeaServiceExecuter Started");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Failed to run OnStart method of NmeaServiceExecuter: {0}", ex.Message);
                if (ex.InnerException != null)
                {
                    m_nlog.Error("InnerException: {0}", ex.InnerException.Message);
                }
                // A bare throw keeps the original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Called when the service stops.
        /// </summary>
        protected override void OnStop()
        {
            // Stop failures are logged but not rethrown, so OnStop always returns normally.
            try
            {
                if (m_nmeaServiceExecuter != null)
                {
                    m_nlog.Info("Stopping NmeaServiceExecuter");
                    m_nmeaServiceExecuter.OnStop();
                    m_nlog.Info("NmeaServiceExecuter Stopped");
                }
                else
                {
                    m_nlog.Info("NmeaServiceExecuter was null at the time of NmeaService OnStop");
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                m_nlog.Error("Failed to run OnStop method of NmeaServiceExecuter: {0}", ex.Message);
                if (ex.InnerException != null)
                {
                    m_nlog.Error("InnerException: {0}", ex.InnerException.Message);
                }
            }
        }


        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            m_nlog.Info("Runtime was unable to locate the exact assembly that the application was linked against for assembly with display name {0}", args.Name);
            AssemblyName loadRequestAssemblyName = new AssemblyName(args.Name);

            Assembly resolvedAssembly = null;

            Bootstrap bootstrap = new Bootstrap();
            // For names without a binding the method returns null, which tells the runtime this
            // handler could not resolve the assembly, so the original load failure stands.
            if (bootstrap.HasAssemblyBinding(loadRequestAssemblyName.Name, null))
            {
                // Assembly has an assembly binding in service configuration. Resolve to the assembly installed into service root
                // i.e. same directory as service exe

                string assemblyPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, loadRequestAssemblyName.Name + ".dll");

                m_nlog.Info("Assembly {0} has an assembly binding in service exe config. Resolving to the assembly on path {1}.", loadRequestAssemblyName.Name, assemblyPath);

                try
                {
                    // On failure the error is logged and resolvedAssembly stays null.
                    resolvedAssembly = Assembly.LoadFrom(assemblyPath);
                    m_nlog.Info("Resolved assembly full name {0}, has code base: {1}", resolvedAssembly.FullName, resolvedAssembly.CodeBase);

                }
                catch (Exception ex)
                {
                    m_nlog.Error("Could not load assembly {0}. Error: {1}.", loadRequestAssemblyName.Name, ex.ToString());
                }

            }
            return resolvedAssembly;
        }

        /// <summary>
        /// Disposes the service
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // This class's InitializeComponent never assigns components, so normally only the base
            // Dispose runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Component Designer generated code

        /// <summary>
        /// Initializes the service component. Defines the name of the service.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Privitix NMEA Service";
        }
        #endregion
    }
}
