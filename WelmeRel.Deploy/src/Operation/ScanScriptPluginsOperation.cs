/*
 * Runs a deploy step that scans a folder for script plugins and then checks for removed plugins,
 * both through one PluginManager and one virtual path that gets a default when the step omits it.
 * The deleted-plugin check runs only after the scan returns without throwing. A failure in either
 * call ends the step: it is logged and rethrown as a DeployOperationException keyed for script
 * plugin scanning.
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
    public class ScanScriptPluginsOperation : DeployOperation
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "ScanScriptPlugins"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute ScanScriptPlugins");

            // Only ScriptPluginsPath is required; the virtual path is optional and gets a default
            // below.
            ValidateParameterNotMissing(lstParameters, new string[] { "ScriptPluginsPath" });

            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
            string strStepIndex = GetValue(lstParameters, "StepIndex");

            string strScriptPluginsPath = GetValue(lstParameters, "ScriptPluginsPath");
            string strScriptPluginsVirtualPath = GetValue(lstParameters, "ScriptPluginsVirtualPath");
            // Only a missing virtual path gets the default; an empty value is passed through
            // unchanged.
            if (strScriptPluginsVirtualPath == null)
            {
                strScriptPluginsVirtualPath = "~/Resources/ScriptPlugins";
            }

            try
            {
                // Scan the script plugins

                PluginManager scriptPlugin = new PluginManager();
                // This scan and the deleted-plugin check below use the same virtual path, so both
                // work on one plugin set.
                scriptPlugin.ScanFolder(strScriptPluginsPath, strScriptPluginsVirtualPath);

                // Check for removed plugins

                scriptPlugin.CheckDeletedPlugins(strScriptPluginsVirtualPath);
            }
            catch(Exception e)
            {
                // Each failure is logged twice: once with the exception and its type, then with
                // the folder and the resolved virtual path.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strMsg = string.Format("Could not scan folder {0} for script plugins using virtual path {1}. Message:{2}", strScriptPluginsPath, strScriptPluginsVirtualPath, e.Message);
                m_nlog.Error(strMsg);
                // Only e.Message follows the key and separator; the original exception is not
                // attached, so its stack trace is kept only in the log.
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_SCRIPTPLUGINS + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }
        #endregion
    }
}
