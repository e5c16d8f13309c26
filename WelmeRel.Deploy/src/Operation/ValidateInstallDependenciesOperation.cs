/*
 * Checks an already registered deploy package before installation, first whether the current Core
 * package permits it, then whether its install dependencies and maximum-version limits are
 * satisfied. Both dependency lookups take the package ID, so they work from stored data rather
 * than a directory. Any exception is logged and rethrown unchanged to fail the operation.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// Validates that the specified deploy packages installs dependency criteria are fulfilled correctly.
    /// </summary>
    [Loadable]
    public class ValidateInstallDependenciesOperation : DeployOperation
    {
        public override string Name { get { return "ValidateInstallDependencies"; } }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute " + this.Name);
            // Parsed before the try, so a missing or non-numeric ID is neither logged nor wrapped
            // here.
            int iDeployPackageID = int.Parse(this.GetValue(lstParameters, "DeployPackageID"));
            try
            {
                DeploymentDependencyValidator validator = new DeploymentDependencyValidator();
                DeployPackageManager manager = new DeployPackageManager();
                DeployPackageBag deployBag = manager.GetDeployPackage(iDeployPackageID, false);
                // When no Core record or no package record is found, the Core permission step is
                // skipped and only the dependency checks run.
                DeployPackageBag coreBag = manager.GetDeployPackage("Core", "com.WelmeRel", false);

                // Check that the current Core package permits the install or update.
                if (deployBag != null && coreBag != null)
                {
                    if (!validator.CheckDeployPackagePermittedForCore(coreBag, deployBag.Name, deployBag.Namespace))
                    {
                        string strDependencyError = String.Format("May not install deploy package {0} for Core package version: {1}", deployBag.Name, coreBag.PackageVersionString);
                        m_nlog.Error(strDependencyError);
                        throw new DeployOperationException(strDependencyError, false);
                    }
                }

                string strError = null;

                // Check for installed packages.
                List<DeployPackageDependency> lstFailingDependencies = validator.GetFailingInstallDependencies(iDeployPackageID);
                List<DeployPackageDependency> lstFailingMaxVersionDependencies = validator.GetFailingMaxVersionInstallDependencies(iDeployPackageID);
                // Either list being non-empty fails the install, and the message built from both
                // lists becomes the exception text.
                if (lstFailingDependencies.Count > 0 || lstFailingMaxVersionDependencies.Count > 0)
                {
                    strError = validator.CreateFailedDependenciesErrorMessage(lstFailingDependencies, lstFailingMaxVersionDependencies);
                    throw new DeployOperationException(strError, false);
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by the checks above pass through this handler too and are
                // logged before being rethrown.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strError = String.Format("Error while validating install dependency. Message:{0}", e.Message);
                m_nlog.Error(strError);
                throw e; //Rethrow to let this operation fail
            }
        }

        #endregion
    }
}
