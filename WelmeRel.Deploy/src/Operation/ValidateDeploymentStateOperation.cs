using System;
using System.Collections.Generic;
using System.IO;
using Privitix.Reflection;
using NLog;
using WelmeRel.Deploy.DAO;
using Privitix.Configuration;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// Validates that the deployment database state is corrected and scans upgrade repository for lost plugins upgrade directories.
    /// Example:
    /// ValidateDeploymentState DeployPackageID="1"
    /// </summary>
    [Loadable]
    public class ValidateDeploymentStateOperation : DeployOperation
    {
        public override string Name { get { return "ValidateDeploymentState"; } }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        /// <summary>
        /// Repairs packages whose files have several destination rows for one file instead of one
        /// row with a raised ref_count, then verifies the repair.
        /// </summary>
        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            // DeployPackageID is only logged; the repair covers every corrupted package, not just
            // this one.
            int iDeployPackageID = int.Parse(GetValue(lstParameters, "DeployPackageID"));
            m_nlog.Info("Execute {0}. Current deploy package ID: {1}", Name, iDeployPackageID);

            DeploymentStateValidator validator = new DeploymentStateValidator();
            List<DeployPackageBag> lstPluginsHavingCorruptedFileRefState = validator.GetDeployPackagesHavingNonUniqueDestinationFileRows();
            if (lstPluginsHavingCorruptedFileRefState.Count > 0)
            {
                string strPluginNames = "";
                foreach (DeployPackageBag bag in lstPluginsHavingCorruptedFileRefState)
                {
                    strPluginNames += bag.Name + ", ";
                }
                // Drops the trailing ", " left by the loop, e.g. "A, B, " becomes "A, B".
                strPluginNames = strPluginNames.TrimEnd(',', ' ');
                m_nlog.Info("Found deploy packages {0} having files with multiple rows in database table \"deploy_package_file_destination\" referencing the same destination file (instead of increased ref_count). Scanning files to synchronize plugins database state with files on disk.", strPluginNames);
                
                // Fix the state by deleting the broken references.
                DeployPackageManager manager = new DeployPackageManager();
                // All corrupted packages are deleted before any is rediscovered, so no rediscovery
                // sees a broken package's rows.
                foreach (DeployPackageBag plugin in lstPluginsHavingCorruptedFileRefState)
                {
                    manager.DeleteDeployPackage(plugin.ID);
                }

                // Rediscover plugins and sync state (if all files have been installed). 
                foreach (DeployPackageBag plugin in lstPluginsHavingCorruptedFileRefState)
                {
                    // The path comes from the deleted bag, which still holds the values read
                    // before deletion.
                    string pluginUpgradeConfigFileAbsolutePath = Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, plugin.ConfigFilePath);
                    // With no config file on disk the package stays deleted from the database.
                    if (File.Exists(pluginUpgradeConfigFileAbsolutePath))
                    {
                        DeployPackageBag discoveredBag = manager.DiscoverLocalDeployPackage(Directory.GetParent(pluginUpgradeConfigFileAbsolutePath).FullName);
                        if (discoveredBag != null)
                        {
                            // Plugin was upgraded to a freshly uploaded version. Rediscover the database state.
                            // We still do not known in which state the plugin was before it was deleted from state 
                            // (both uploaded, installed, or verified), so it is not known how far upgrade logic had come before it was interrupted.
                            // It may still have been installed, so now we need to determine weather it has been installed or not.

                            // Register the package in the database and store deploy state (will be partial: ref counts will be wrong)
                            manager.RegisterDeployPackage(discoveredBag);



                            // The status is the one from before deletion; a package that was not
                            // installed stays at its newly registered state.
                            if (plugin.InstallStatus == InstallStatus.Installed)
                            {
                                // We loaded an upgrade package that has been installed
                                // We must check whether it has been installed by checking if all files exists on disk
                                // If all files exist, sync database by increasing ref counters by 1 for all the package's files, and set install status to installed 

                                bool bAllFilesDeployedAtDestination = true;
                                foreach (DeployPackageFileBag file in discoveredBag.DeployPackageFiles)
                                {
                                    // The destination is root + destination root directory +
                                    // relative path.
                                    string strFileDestinationAbsolutePath = Path.Combine(Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, file.DestinationRootDirectoryPath), file.DestinationRootRelativeFilePath);
                                    if (!File.Exists(strFileDestinationAbsolutePath))
                                    {
                                        bAllFilesDeployedAtDestination = false;
                                        // One missing file is enough to leave the package not
                                        // installed.
                                        break;
                                    }
                                }
                                if (bAllFilesDeployedAtDestination)
                                {
                                    // Reloaded so the file IDs are the ones assigned at
                                    // registration; the discovered bag does not carry them.
                                    DeployPackageBag restoredBag = manager.GetDeployPackage(discoveredBag.Name, discoveredBag.Namespace, false);
                                    if(restoredBag.DeployPackageFiles != null)
                                    {
                                        // Each file's ref count is raised once to match the files
                                        // already found on disk.
                                        manager.SetDeployPackageFilesCopiedIncreaseRefCount(restoredBag.DeployPackageFiles.ConvertAll<int>(delegate(DeployPackageFileBag dpf) { return dpf.ID; }));
                                    }
                                    manager.SetDeployPackageInstallStatus(discoveredBag.Name, discoveredBag.Namespace, InstallStatus.Installed);
                                }
                                else
                                {
                                    // Some files not yet deployed at destination.
                                    // We must leave the state at uploaded, and let the upgrade logic install files when it reaches install step.
                                    m_nlog.Info("Not all files of deploy package {0} were deployed at to their destination. The deploy package will not be marked installed and its files not marked copied.", discoveredBag.Name);
                                }
                            }
                        }
                    }
                }
            }

            //Validation
            List<DeployPackageBag> lstPluginsStillHavingCorruptedFileRefState = validator.GetDeployPackagesHavingNonUniqueDestinationFileRows();
            // The check is repeated; any rows still duplicated fail the operation and need manual
            // repair.
            if (lstPluginsStillHavingCorruptedFileRefState.Count > 0)
            {
                string strPluginNames = "";
                foreach (DeployPackageBag bag in lstPluginsStillHavingCorruptedFileRefState)
                {
                    strPluginNames += bag.Name + ",";
                }
                strPluginNames = strPluginNames.TrimEnd(',');
                m_nlog.Error("ValidateDeploymentState operation failed to fix corrupted ref count state for plugins {0}: the table \"deploy_package_file_destination\" contains multiple rows that reference same destination file. A manual database update is required to sync with files on disk.", strPluginNames);
                throw new DeployOperationException("Database ref count state for plugins " + strPluginNames + " is corrupted. A manual database update is required to sync with files on disk.");
            }
        }
        #endregion
    }
}
