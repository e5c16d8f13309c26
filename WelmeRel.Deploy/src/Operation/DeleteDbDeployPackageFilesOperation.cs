/*
 * Removes a database deploy package's files by parsing the DeployPackageID parameter and passing
 * it to DeployPackageManager. A failure during the delete is logged with its type and message,
 * then rethrown as a DeployOperationException that joins the delete-package-files key to the
 * original message.
 */
namespace WelmeRel.Deploy.Operation
{
using Privitix.IO;
    using System;
    using System.Collections.Generic;
    using Privitix.Reflection;
    using NLog;

    #region DeleteDbDeployPackageFilesOperation
    [Loadable]
    public class DeleteDbDeployPackageFilesOperation : DeployOperation
    {
        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        public override string Name
        {
            get
            {
                return "DeleteDbDeployPackageFiles";
            }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute DeleteDbDeployPackageFiles");
            // DeployPackageID is not validated first. If it is missing, int.Parse(null) throws
            // ArgumentNullException, and that happens outside the try, so it is not wrapped.
            int iDeployPackageID = int.Parse(GetValue(lstParameters, "DeployPackageID"));
            try
            {
                // A new manager is created on each Execute call, so no manager state carries over
                // between runs.
                DeployPackageManager dpm = new DeployPackageManager();
                dpm.DeleteDeployPackageFiles(iDeployPackageID);
            }
            catch (Exception exDelete)
            {
                m_nlog.ErrorException(exDelete.GetType().ToString(), exDelete);
                string strErrMessage = string.Format("Could not delete database deploy package files for deploy package ID {0}. Message:{1}", iDeployPackageID.ToString(), exDelete.Message);
                m_nlog.Error(strErrMessage);
                // Only the original message is carried forward, because no inner exception is
                // passed, so the original stack trace survives only in the log written above.
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DELETE_DB_DEPLOYPACKAGEFILES + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + exDelete.Message);
            }

        }
    }
    #endregion
}
