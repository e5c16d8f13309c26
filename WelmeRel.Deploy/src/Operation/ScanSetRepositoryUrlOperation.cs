/*
 * Registers every deploy package found in a directory under a repository URL given as a parameter.
 * Execute requires ScanDirectoryPath and RepositoryUrl and asks DeployPackageManager to discover
 * the packages in that directory. It copies each discovered package into a new bag that differs
 * only in its repository URL, then registers that bag. A missing directory is logged and the step
 * returns normally. Any failure during discovery or registration is logged and rethrown as a
 * WelmeRelDeployException.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy;
using NLog;
using Privitix.Configuration;
using System.IO;
using Privitix.Localization;
using Privitix.Reflection;
using Privitix.ObjectEvent;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// Scan a directory with deploy packages and put the entries in the database with the given repository url
    /// </summary>
    [Loadable]
    public class ScanSetRepositoryUrlOperation : DeployOperation
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "ScanSetRepositoryUrl"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute ScanSetRepositoryUrl");

            // Both parameters are required, and each is checked in its own call in this order.
            ValidateParameterNotMissing(lstParameters, new string[] { "ScanDirectoryPath" });
            ValidateParameterNotMissing(lstParameters, new string[] { "RepositoryUrl" });

            string strScanDirectoryPath = GetValue(lstParameters, "ScanDirectoryPath");
            string strRepositoryUrl = GetValue(lstParameters, "RepositoryUrl");
            
            DirectoryInfo directoryInfo = new DirectoryInfo(strScanDirectoryPath);
            // A nonexistent directory is only logged, so the operation does not fail and nothing
            // is registered.
            if (directoryInfo.Exists)
            {
                // Packages registered before an exception stay registered, because the catch only
                // logs and rethrows.
                try
                {
                    // One manager instance handles discovery and every registration. An empty
                    // discovery result registers nothing and ends without error.
                    DeployPackageManager deployPackageManager = new DeployPackageManager();

                    // Discover the deploy packages in the directory
                    List<DeployPackageBag> lstDiscoveredDeployPackages = deployPackageManager.DiscoverLocalDeployPackages(strScanDirectoryPath);

                    // Register the discovered deploy packages
                    foreach (DeployPackageBag aDiscoveredDeployPackage in lstDiscoveredDeployPackages)
                    {
                        // Create a new deploy package bag from the discovered deploy package, but with the given repository url
                        DeployPackageBag newDeployPackageBag = new DeployPackageBag(
                            aDiscoveredDeployPackage.ID,
                            aDiscoveredDeployPackage.Name, 
                            aDiscoveredDeployPackage.Namespace,
                            aDiscoveredDeployPackage.Category, 
                            aDiscoveredDeployPackage.Description,
                            aDiscoveredDeployPackage.InstallNotes,
                            aDiscoveredDeployPackage.ConfigFilePath, 
                            aDiscoveredDeployPackage.PackageVersionString,
                            aDiscoveredDeployPackage.ServerVersionString, 
                            aDiscoveredDeployPackage.DeployPackageFiles, 
                            aDiscoveredDeployPackage.InstallStatus, 
                            strRepositoryUrl,
                            aDiscoveredDeployPackage.InstallSteps, 
                            aDiscoveredDeployPackage.UninstallSteps, 
                            aDiscoveredDeployPackage.DeployPackageDependencies);
                        
                        // Add the deploy package to database
                        deployPackageManager.RegisterDeployPackage(newDeployPackageBag);
                    }                   
                }
                catch (Exception e)
                {
                    // The null check keeps the text readable when the exception has no message.
                    // This formatted text becomes the detail after the key separator.
                    string strMsg = string.Format("Error while searching and registering deploy packages at directory path '{0}'. Exception message: {1}", strScanDirectoryPath, e.Message == null ? "" : e.Message);
                    m_nlog.ErrorException(strMsg, e);
                    // Reuses the directory-scan language key, so callers see the same key as for a
                    // plain directory scan.
                    throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_DEPLOYPACKAGE_DIRECTORY_SCAN_DEPLOYPACKAGE
                        + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strMsg);
                }
            }
            else
            {
                m_nlog.Error("The directory path {0} to scan for deploy packages did not exist. Skipping scan.", strScanDirectoryPath);
            }
        }
        #endregion
    }
}
