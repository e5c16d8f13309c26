/*
 * Installs database packages from a directory as a deploy step. Execute requires DbPackagesPath,
 * which RelativeDirectoryPath can override when it is set. The relative path is resolved against
 * the folder that holds the deploy package's config file. The final path goes to
 * PackageManager.InstallPackages, and any installer error is wrapped in a
 * DeployOperationException.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.IO;
using NLog;
using Privitix.Install.DB;
using Privitix.Configuration;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// InstallDbPackagesOperation class.
    /// </summary>
    [Privitix.Reflection.Loadable]
    public class InstallDbPackagesOperation : DeployOperation
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override string Name
        {
            get
            {
                return "InstallDbPackages";
            }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute InstallDbPackages");

            ValidateParameterNotMissing(lstParameters, "DbPackagesPath");

            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
            string strStepIndex = GetValue(lstParameters, "StepIndex");
            string strDbPackagesPath = GetValue(lstParameters, "DbPackagesPath");
            string strRelativeDirectoryPath = GetValue(lstParameters, "RelativeDirectoryPath");

            // When RelativeDirectoryPath is set, it replaces DbPackagesPath. Example: config file
            // Packages\X\deploy.xml, root C:\App and relative path db give C:\App\Packages\X\db.
            if (strRelativeDirectoryPath != null)
            {
                DeployPackageManager oDeployPackageManager = new DeployPackageManager();
                // Errors in this block, such as a non-numeric package ID, occur outside the try
                // below and propagate unwrapped.
                DeployPackageBag oDeployPackageBag = oDeployPackageManager.GetDeployPackage(Int32.Parse(strDeployPackageID), false);
                
                string strConfigFilePath = oDeployPackageBag.ConfigFilePath;
                if (strConfigFilePath == null)
                {
                    throw new DeployOperationException("Config file path was null");
                }

                strConfigFilePath = Path.IsPathRooted(strConfigFilePath) ? strConfigFilePath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, strConfigFilePath);
                FileInfo oFi = new FileInfo(strConfigFilePath);
                strDbPackagesPath = Path.Combine(oFi.DirectoryName, strRelativeDirectoryPath);
            }

            try
            {
                Privitix.Install.DB.PackageManager.InstallPackages(strDbPackagesPath);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string errorMessage = String.Format("Could not install database packages on path {0}. Message:{1}", strDbPackagesPath, ex.Message);
                m_nlog.Error(errorMessage);


                // The rethrown message carries the install language key and the inner message
                // only; the path appears only in the log line above.
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_INSTALL_DBPACKAGES + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + ex.Message);
            }

        }
    }
}
