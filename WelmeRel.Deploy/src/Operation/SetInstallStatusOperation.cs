/*
 * Sets the install status of a deploy package identified by name and namespace, with the status
 * supplied as an InstallStatus enum member name. The three parameters are checked for presence
 * first, then the status string is parsed, and only the manager update runs inside the try that
 * logs and wraps failures.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Deploy.Operation
{
    [Loadable]
    public class SetInstallStatusOperation : DeployOperation
    {
        public override string Name { get { return "SetInstallStatus"; } }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute SetInstallStatus");
            this.ValidateParameterNotMissing(lstParameters, new string[] { "InstallStatus", "DeployPackageName", "DeployPackageNamespace" });
            string strDeployPackageName = GetValue(lstParameters, "DeployPackageName");
            string strDeployPackageNamespace = GetValue(lstParameters, "DeployPackageNamespace");
            string strInstallStatus = GetValue(lstParameters, "InstallStatus");
            // Enum.Parse is case-sensitive here and throws for a name that is not an InstallStatus
            // member; because this is outside the try, that error is not wrapped.
            InstallStatus newStatus = (InstallStatus)Enum.Parse(typeof(InstallStatus), strInstallStatus);
            m_nlog.Info(String.Format("Setting deploy package install status to {0} for deploy package name {1} and namespace {2}", strInstallStatus, strDeployPackageName, strDeployPackageNamespace));

            try
            {
                DeployPackageManager manager = new DeployPackageManager();
                manager.SetDeployPackageInstallStatus(strDeployPackageName, strDeployPackageNamespace, newStatus);
            }
            catch (Exception e)
            {
                // Wrapped failures carry the error key, the separator and the original message, so
                // callers still see the underlying cause.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strError = String.Format("Error setting deploy package having name {0} and namespace {1} to install status {2}. Message:{3}", strDeployPackageName, strDeployPackageNamespace, strInstallStatus, e.Message);
                m_nlog.Error(strError);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SET_INSTALLSTATUS + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }

        }

        #endregion
    }
}
