/*
 * Checks, before a package is installed from a directory, whether the current Core package allows
 * it and whether the dependencies declared in the directory's config file are met. The package ID
 * is used only for the Core permission check, while the dependency lists come from the directory
 * path. Any failure, including the operation's own exceptions, is logged and then rethrown
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Deploy.Operation
{
    [Loadable]
    /// <summary>
    /// Validates the dependency specified in the project installation config file - given by a path.
    /// </summary>
    public class ValidateConfigFileInstallDependenciesOperation : DeployOperation
    {
        public override string Name { get { return "ValidateConfigFileInstallDependenciesOperation"; } }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute " + this.Name);
            // The directory path is handed unchanged to both config-file dependency checks.
            string strInstallationFilePath = GetValue(lstParameters, "DeployPackageDirectoryPath");
            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
            int iPackageID = int.Parse(strDeployPackageID);
            
            m_nlog.Info("Checking deploy package dependencies in config file of directory {0}", strInstallationFilePath);

            try
            {
                DeploymentDependencyValidator validator = new DeploymentDependencyValidator();
                DeployPackageManager manager = new DeployPackageManager();
                DeployPackageBag deployBag = manager.GetDeployPackage(iPackageID, false);
                // Core is looked up by the fixed name Core and namespace com.WelmeRel; if either
                // record is missing, the permission check is skipped rather than failing.
                DeployPackageBag coreBag = manager.GetDeployPackage("Core", "com.WelmeRel", false);

                // Check that the current core package permits the install or update
                if (deployBag != null && coreBag != null)
                {
                    if (!validator.CheckDeployPackagePermittedForCore(coreBag, deployBag.Name, deployBag.Namespace))
                    {
                        string strDependencyError = String.Format("May not upgrade deploy package {0} for Core package version: {1}", deployBag.Name, coreBag.PackageVersionString);
                        m_nlog.Error(strDependencyError);
                        throw new DeployOperationException(strDependencyError);
                    }
                }

                List<DeployPackageDependency> lstFailingDependencies = validator.GetConfigFileFailingInstallDependencies(strInstallationFilePath);
                // Two separate checks run, one for ordinary install dependencies and one for
                // upper-version limits; the operation fails if either list is non-empty, and one
                // message describes both.
                List<DeployPackageDependency> lstFailingMaxVersionDependencies = validator.GetConfigFileFailingMaxVersionInstallDependencies(strInstallationFilePath);
                if (lstFailingDependencies.Count > 0 || lstFailingMaxVersionDependencies.Count > 0)
                {
                    string strError = validator.CreateFailedDependenciesErrorMessage(lstFailingDependencies, lstFailingMaxVersionDependencies);
                    m_nlog.Error("Some dependencies where not met: {0}", strError);
                    throw new DeployOperationException(strError, false);
                }
            }
            catch (Exception e)
            {
                // The DeployOperationException thrown above also lands here, so its message is
                // logged again before the same object is rethrown.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strError = String.Format("Error while validating config file install dependencies. Message:{0}", e.Message);
                m_nlog.Error(strError);
                throw e; //Rethrow to let this operation fail
            }
        }

        #endregion
    }
}
