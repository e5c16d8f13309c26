/*
 * Runs a deploy step that scans one folder for page plugins through a PagePluginManager, mapping
 * it to a virtual path that gets a default when the step leaves it out. Any failure during the
 * scan is logged and turned into a DeployOperationException whose message starts with a predefined
 * key.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy;
using NLog;
using Privitix.Configuration;
using Privitix.Localization;
using Privitix.Reflection;
using Privitix.ObjectEvent;
using Privitix.Web;
using Privitix.Web.UI.Plugin;
using Privitix.Web.Script.Plugin;

namespace WelmeRel.Deploy.Operation
{
    [Loadable]
    public class ScanPagePluginsOperation : DeployOperation
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "ScanPagePlugins"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute ScanPagePlugins");

            // Only PagePluginsPath is required here; the virtual path is optional and handled
            // below.
            ValidateParameterNotMissing(lstParameters, new string[] { "PagePluginsPath" });

            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
            string strStepIndex = GetValue(lstParameters, "StepIndex");

            string strPagePluginsPath = GetValue(lstParameters, "PagePluginsPath");
            string strPagePluginsVirtualPath = GetValue(lstParameters, "PagePluginsVirtualPath");
            // Only a missing parameter gets the default. An empty string is passed on as it is.
            if (strPagePluginsVirtualPath == null)
            {
                // The default points at the ScriptPlugins virtual path, the same one the script
                // plugin scan uses.
                strPagePluginsVirtualPath = "~/Resources/ScriptPlugins";
            }

            try
            {
                // Scan the page plugins

                PagePluginManager pagePlugin = new PagePluginManager();
                // The argument order is the physical folder first, then the virtual path.
                pagePlugin.ScanFolder(strPagePluginsPath, strPagePluginsVirtualPath);
            }
            catch(Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                // The message uses the virtual path after defaulting, so the log records the path
                // that was actually passed to the scan.
                string strMsg = string.Format("Could not scan folder {0} for page plugins using virtual path {1}. Message:{2}", strPagePluginsPath, strPagePluginsVirtualPath, e.Message);
                m_nlog.Error(strMsg);
                // The thrown message is the scan key, the separator and e.Message; e itself is not
                // attached, so the stack trace is kept only by the ErrorException log entry above.
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_PAGEPLUGINS + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }
        #endregion
    }
}
