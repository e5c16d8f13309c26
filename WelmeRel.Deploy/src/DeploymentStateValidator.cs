/*
 * Reports deployment state from the database and the local file system. It covers packages with
 * duplicate destination file rows, unmet dependencies, installed dependants, text forms of those
 * lists, and an install order for queued packages. Each method creates its own
 * DeployPackageManager or reader, and no state is shared between calls. The install order uses the
 * same two-step simulation as DeploymentDependencyValidator, but a dependency is judged only
 * against the first pooled package with its name and namespace. The string helpers include
 * namespace and version where the other validator lists names only.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy.DAO;
using NLog;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// This is the validator used to validate the state for server (actually for the database) and the local file system.
    /// </summary>
    public class DeploymentStateValidator
    {
        private Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public List<DeployPackageBag> GetDeployPackagesHavingNonUniqueDestinationFileRows()
        {
            DeployPackageManager manager = new DeployPackageManager();
            // Passes the manager's result straight through, with no filtering or ordering added.
            return manager.GetDeployPackagesHavingNonUniqueDestinationFileRows();
        }

        /// <summary>
        /// Looks up each dependency's package by name and namespace, possibly getting null, and
        /// keeps the dependency when IsSatisfiedByDeployPackage returns false. A null list throws
        /// from the foreach.
        /// </summary>
        public List<DeployPackageDependency> GetFailingInstallDependencies(List<DeployPackageDependency> lstDeployPackageDependencies)
        {
            List<DeployPackageDependency> lstFailingDependencies = new List<DeployPackageDependency>();

            DeployPackageManager manager = new DeployPackageManager();

            foreach (DeployPackageDependency dd in lstDeployPackageDependencies)
            {
                DeployPackageBag dependedDeployPackage = manager.GetNotDeletedDeployPackage(dd.Name, dd.Namespace, false);
                if (!dd.IsSatisfiedByDeployPackage(dependedDeployPackage))
                {
                    lstFailingDependencies.Add(dd);
                }
            }

            return lstFailingDependencies;
        }

        /// <summary>
        /// Reads the package from a directory and checks its dependencies against recorded
        /// packages. It throws WelmeRelDeployException when the directory is missing or
        /// DiscoverLocalDeployPackage finds no package there.
        /// </summary>
        public List<DeployPackageDependency> GetConfigFileFailingInstallDependencies(string strDeployPackageDirectoryPath)
        {
            List<DeployPackageDependency> lstDependencies = new List<DeployPackageDependency>();

            System.IO.DirectoryInfo deployPackageDir = new System.IO.DirectoryInfo(strDeployPackageDirectoryPath);
            if (!deployPackageDir.Exists)
            {
                throw new WelmeRelDeployException(string.Format("The specified directory does not exist: {0}.", strDeployPackageDirectoryPath));
            }


            // Read the deploy package from the directory
            DeployPackageManager manager = new DeployPackageManager();

            DeployPackageBag deployPackage = manager.DiscoverLocalDeployPackage(strDeployPackageDirectoryPath);
            if (deployPackage == null)
            {
                throw new WelmeRelDeployException(string.Format("No deploy package exist in the specified directory {0}.", strDeployPackageDirectoryPath));
            }

            foreach (DeployPackageDependency dd in deployPackage.DeployPackageDependencies)
            {
                DeployPackageBag dependedDeployPackage = manager.GetNotDeletedDeployPackage(dd.Name, dd.Namespace, false);
                if (!dd.IsSatisfiedByDeployPackage(dependedDeployPackage))
                {
                    lstDependencies.Add(dd);
                }
            }

            return lstDependencies;
        }

        /// <summary>
        /// Returns the manager's dependants for the package's name, namespace and version string.
        /// It throws when GetNotDeletedDeployPackage returns null for the ID.
        /// </summary>
        public List<DeployPackageBag> GetFailingUninstallDependants(int iDeployPackageID)
        {
            List<DeployPackageBag> lstDependentDeployPackages = null;

            DeployPackageManager manager = new DeployPackageManager();

            DeployPackageBag deployPackage = manager.GetNotDeletedDeployPackage(iDeployPackageID, false);
            if (deployPackage != null)
            {
                // Check the dependants before allowing deletion
                lstDependentDeployPackages = manager.GetInstalledNotDeletedDependentDeployPackages(deployPackage.Name, deployPackage.Namespace, deployPackage.PackageVersionString);

            }
            else
            {
                throw new WelmeRelDeployException(string.Format("Deploy package with ID {0} was not found. Is it marked deleted?", iDeployPackageID));
            }

            return lstDependentDeployPackages;
        }

        public string CreateDependenciesString(List<DeployPackageDependency> lstDeployPackageDependencies)
        {
            string strRetVal = "";
            if (lstDeployPackageDependencies != null)
            {
                foreach (DeployPackageDependency dd in lstDeployPackageDependencies)
                {
                    // Each entry uses the dependency's own ToString, and entries are joined by ","
                    // with no space: X and Y give "X,Y". Null or empty gives "".
                    strRetVal += dd.ToString() + ",";
                }
                // TrimEnd removes every trailing comma, including any at the end of the last
                // ToString result.
                strRetVal = strRetVal.TrimEnd(new char[] { ',' });
            }
            return strRetVal;
        }

        public string CreateDependenciesString(List<DeployPackageBag> lstDependentDeployPackages)
        {
            string strRetVal = "";
            if (lstDependentDeployPackages != null)
            {
                foreach (DeployPackageBag dd in lstDependentDeployPackages)
                {
                    // Example: two packages give "com.x:A:1.2,com.x:B:2.0", in namespace, name,
                    // version order.
                    strRetVal += dd.Namespace + ":" + dd.Name + ":" + dd.PackageVersionString + ",";
                }
                strRetVal = strRetVal.TrimEnd(new char[] { ',' });
            }
            return strRetVal;
        }

        /// <summary>
        /// Use to get a list with installable deploy packages (dependencies must be solved).
        /// </summary>
        public List<DeployPackageBag> GetInstallableDeployPackagesInInstallOrder()
        {
            // No-dependency packages come first. Then passes run until one accepts nothing or
            // nothing is pending, and packages left pending are logged and omitted.
            List<DeployPackageBag> lstInstallableDeployPackagesInInstallOrder = new List<DeployPackageBag>();
            // This list is the pool counted as available: the installed packages plus an Installed
            // copy of each accepted package.
            List<DeployPackageBag> lstFailingDeployPackages = new List<DeployPackageBag>();

            WelmeRel.Deploy.DAO.DeployPackageReaderDAO deployPackageReader =
                new WelmeRel.Deploy.DAO.DeployPackageReaderDAO();

            List<DeployPackageBag> lstInstalledDeployPackages = deployPackageReader.GetInstalledDeployPackages();

            // Add the already installed deployPackages. These will be used when checking dependencies when calling IsSatisfiedByDeployPackage()
            lstFailingDeployPackages.AddRange(lstInstalledDeployPackages);

            List<DeployPackageBag> lstInstallableDeployPackages = deployPackageReader.GetInstallableDeployPackages();
            List<DeployPackageBag> lstInstallableDependentDeployPackages = new List<DeployPackageBag>();

            // Step 1. Add the packages with no dependencies...
            List<DeployPackageBag> lstInstalledDeployPackagesPerLoop = new List<DeployPackageBag>();
            foreach (DeployPackageBag dependentDeployPackage in lstInstallableDeployPackages)
            {
                if (dependentDeployPackage.DeployPackageDependencies.Count == 0)
                {
                    // The pool gets the Installed copy, and the return list keeps the original
                    // object.
                    lstFailingDeployPackages.Add(this.CreateInstalledDeployPackage(dependentDeployPackage));

                    // Save for return.
                    lstInstallableDeployPackagesInInstallOrder.Add(dependentDeployPackage);
                }
                else
                {
                    // Save for later...
                    lstInstallableDependentDeployPackages.Add(dependentDeployPackage);
                }
            }

            // STEG 2
            while (true)
            {
                lstInstalledDeployPackagesPerLoop = new List<DeployPackageBag>();

                // Loop deploy packages
                foreach (DeployPackageBag deployPackage in lstInstallableDependentDeployPackages)
                {
                    bool bAllCanBeFinallyInstalled = true;

                    // Loop dependencies of deployPackage.
                    foreach (DeployPackageDependency dependency in deployPackage.DeployPackageDependencies)
                    {
                        // OK, Search among lstInstalledDeployPackages for non-deleted (or non failed) dependency...
                        // see if the other deploy packages are installed or installable for the provided list.
                        bool bFound = false;
                        foreach (DeployPackageBag okdependentDeployPackage in lstFailingDeployPackages)
                        {
                            // The first pooled package with the dependency's name and namespace
                            // decides alone. Installed packages enter the pool before queued ones,
                            // so if an installed entry fails the check, a later pooled entry with
                            // the same name and namespace is never consulted.
                            if (dependency.Name == okdependentDeployPackage.Name && dependency.Namespace == okdependentDeployPackage.Namespace)
                            {
                                bFound = dependency.IsSatisfiedByDeployPackage(okdependentDeployPackage);
                                break;
                            }
                        }

                        if (!bFound)
                        {
                            // Not all dependencies can be solved, break
                            bAllCanBeFinallyInstalled = false;
                            break;
                        }
                    }

                    if (bAllCanBeFinallyInstalled)
                    {
                        // Joining the pool at once lets later packages in the same pass depend on
                        // this one.
                        lstFailingDeployPackages.Add(this.CreateInstalledDeployPackage(deployPackage));

                        // Save for later removal from 'lstInstallableDependentDeployPackages' (can not remove in this foreach iteration).
                        lstInstalledDeployPackagesPerLoop.Add(deployPackage);

                        // Save for return.
                        lstInstallableDeployPackagesInInstallOrder.Add(deployPackage);
                    }
                }

                // Remove the ones just added in this loop.
                foreach (DeployPackageBag okDeployPackage in lstInstalledDeployPackagesPerLoop)
                {
                    // Removal matches name and namespace only, so other pending versions of an
                    // accepted package also leave the pending list.
                    lstInstallableDependentDeployPackages.RemoveAll((dependentDeployPackage) => 
                    {
                        return (okDeployPackage.Name == dependentDeployPackage.Name && okDeployPackage.Namespace == dependentDeployPackage.Namespace);
                    });
                }

                // A pass that accepts nothing leaves the pool unchanged, so stopping here keeps
                // the loop finite.
                if (lstInstalledDeployPackagesPerLoop.Count == 0 || lstInstallableDependentDeployPackages.Count == 0)
                {
                    // If we not found any new in this loop there won't be any more...
                    // if 'lstInstallableDependentDeployPackages' is empty there is nothing to solve so jump out...
                    break;
                }
            }

            if (lstInstallableDependentDeployPackages.Count > 0)
            {
                string strPackages = "";
                foreach (DeployPackageBag failingPackage in lstInstallableDependentDeployPackages)
                {
                    strPackages += failingPackage.Name + ", ";
                }
                // TrimEnd strips the trailing ", " before the names are logged as one error line.
                strPackages = strPackages.TrimEnd(new char[] { ' ', ',' });

                m_nlog.Error("The following registered deploy packages could not be installed because of failing dependencies: {0}", strPackages);
            }

            return lstInstallableDeployPackagesInInstallOrder;
        }



        /// <summary>
        /// Used from 'GetInstallableDeployPackagesInInstallOrder()'.
        /// </summary>
        private DeployPackageBag CreateInstalledDeployPackage(DeployPackageBag deployPackage)
        {
            // Builds a new bag with InstallStatus.Installed for the pool; every other value is
            // passed to the constructor as it is.
            return new DeployPackageBag(deployPackage.ID, deployPackage.Name, deployPackage.Namespace,
                deployPackage.Category, deployPackage.Description, deployPackage.InstallNotes, deployPackage.ConfigFilePath,
                deployPackage.PackageVersionString, deployPackage.ServerVersionString, deployPackage.DeployPackageFiles,
                InstallStatus.Installed, deployPackage.RepositoryUrl, deployPackage.InstallSteps,
                deployPackage.UninstallSteps, deployPackage.DeployPackageDependencies);
        }

    }
}
