/*
 * Checks whether deploy packages' dependencies are met by the packages the manager returns as not
 * deleted. It also finds dependants of a package, turns the results into message text, and orders
 * queued installable packages so that each comes after what it needs. Each check looks up the
 * depended package by name and namespace through DeployPackageManager and asks the dependency
 * whether that package, possibly null, satisfies it, using either the full check or the
 * maximum-version check. The dependency list comes from a package loaded by ID, from a package
 * read from a directory, or directly from the caller. No state is shared between calls; each
 * method creates its own manager or reader.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy.DAO; 
using NLog;

namespace WelmeRel.Deploy
{
    public class DeploymentDependencyValidator
    {
        private Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the dependencies of the package with this ID that the recorded packages do not
        /// satisfy. A package with no dependencies gives an empty list, and an ID for which
        /// GetNotDeletedDeployPackage returns null throws WelmeRelDeployException.
        /// </summary>
        public List<DeployPackageDependency> GetFailingInstallDependencies(int iDeployPackageID)
        {
            List<DeployPackageDependency> lstFailingDependencies = new List<DeployPackageDependency>();

            DeployPackageManager manager = new DeployPackageManager();

            DeployPackageBag deployPackage = manager.GetNotDeletedDeployPackage(iDeployPackageID, false);
            if (deployPackage != null)
            {
                foreach (DeployPackageDependency dd in deployPackage.DeployPackageDependencies)
                {
                    // The lookup may return null; the null is passed on unchanged, and
                    // IsSatisfiedByDeployPackage decides.
                    DeployPackageBag dependedDeployPackage = manager.GetNotDeletedDeployPackage(dd.Name, dd.Namespace, false);
                    if (!dd.IsSatisfiedByDeployPackage(dependedDeployPackage))
                    {
                        lstFailingDependencies.Add(dd);
                    }
                }
            }
            else
            {
                throw new WelmeRelDeployException(string.Format("Deploy package with ID {0} was not found.", iDeployPackageID));
            }

            return lstFailingDependencies;
        }

        /// <summary>
        /// Walks the same dependencies as the ID overload of GetFailingInstallDependencies but asks
        /// only IsMaxVersionSatisfiedByDeployPackage. This gives the kind of list
        /// CreateFailedDependenciesErrorMessage reports as having too high a version.
        /// </summary>
        public List<DeployPackageDependency> GetFailingMaxVersionInstallDependencies(int iDeployPackageID)
        {
            List<DeployPackageDependency> lstFailingDependencies = new List<DeployPackageDependency>();

            DeployPackageManager manager = new DeployPackageManager();

            DeployPackageBag deployPackage = manager.GetNotDeletedDeployPackage(iDeployPackageID, false);
            if (deployPackage != null)
            {
                foreach (DeployPackageDependency dd in deployPackage.DeployPackageDependencies)
                {
                    DeployPackageBag dependedDeployPackage = manager.GetNotDeletedDeployPackage(dd.Name, dd.Namespace, false);
                    if (!dd.IsMaxVersionSatisfiedByDeployPackage(dependedDeployPackage))
                    {
                        lstFailingDependencies.Add(dd);
                    }
                }
            }
            else
            {
                throw new WelmeRelDeployException(string.Format("Deploy package with ID {0} was not found.", iDeployPackageID));
            }

            return lstFailingDependencies;
        }

        /// <summary>
        /// Checks a list the caller already holds, without loading an owning package, so no
        /// not-found exception can occur. A null list throws from the foreach.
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
        /// Maximum-version counterpart of the list overload above, with the same lookup per
        /// dependency.
        /// </summary>
        public List<DeployPackageDependency> GetFailingMaxVersionInstallDependencies(List<DeployPackageDependency> lstDeployPackageDependencies)
        {
            List<DeployPackageDependency> lstFailingDependencies = new List<DeployPackageDependency>();

            DeployPackageManager manager = new DeployPackageManager();

            foreach (DeployPackageDependency dd in lstDeployPackageDependencies)
            {
                DeployPackageBag dependedDeployPackage = manager.GetNotDeletedDeployPackage(dd.Name, dd.Namespace, false);
                if (!dd.IsMaxVersionSatisfiedByDeployPackage(dependedDeployPackage))
                {
                    lstFailingDependencies.Add(dd);
                }
            }

            return lstFailingDependencies;
        }

        /// <summary>
        /// Reads the package from a directory rather than by ID, then checks its dependencies
        /// against recorded packages. It throws WelmeRelDeployException when the directory is
        /// missing or DiscoverLocalDeployPackage finds no package there.
        /// </summary>
        public List<DeployPackageDependency> GetConfigFileFailingInstallDependencies(string strDeployPackageDirectoryPath)
        {
            List<DeployPackageDependency> lstDependencies = new List<DeployPackageDependency>();

            System.IO.DirectoryInfo deployPackageDir = new System.IO.DirectoryInfo(strDeployPackageDirectoryPath);
            // The directory is checked first, so a bad path gets its own message instead of the
            // discovery one.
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
        /// Maximum-version counterpart of the directory check, with the same two exceptions.
        /// </summary>
        public List<DeployPackageDependency> GetConfigFileFailingMaxVersionInstallDependencies(string strDeployPackageDirectoryPath)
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
                if (!dd.IsMaxVersionSatisfiedByDeployPackage(dependedDeployPackage))
                {
                    lstDependencies.Add(dd);
                }
            }

            return lstDependencies;
        }

        /// <summary>
        /// Returns whatever GetInstalledNotDeletedDependentDeployPackages gives for the package's
        /// name, namespace and version string, without filtering it. It throws when
        /// GetNotDeletedDeployPackage returns null for the ID.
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
                // Names are joined with ", ", so [A, B] gives "A, B". Null or empty gives "", and
                // namespaces and versions are left out.
                strRetVal = string.Join(", ", lstDeployPackageDependencies.ConvertAll<string>(
                        delegate(DeployPackageDependency dep)
                        {
                            return dep.Name;
                        }).ToArray());
            }
            return strRetVal;
        }

        /// <summary>
        /// Both lists must be non-null because Count is read on each. The minimum-version sentence
        /// comes first and the too-high sentence second, separated by ". " when both exist; two
        /// empty lists give "".
        /// </summary>
        public string CreateFailedDependenciesErrorMessage(List<DeployPackageDependency> lstFailedMinVersionDependencies, List<DeployPackageDependency> lstFailedMaxVersionDependencies)
        {
            string strRetVal = "";
            if (lstFailedMinVersionDependencies.Count > 0)
            {
                List<DeployPackageDependency> mandatoryDependencies = lstFailedMinVersionDependencies.FindAll((x) => { return !(x.OnlyIfExists); });
                List<DeployPackageDependency> optionalDependencies = lstFailedMinVersionDependencies.FindAll((x) => { return (x.OnlyIfExists); });

                // Dependencies with OnlyIfExists set count as optional, and the verb follows the
                // mix: only mandatory gives "install", only optional gives "upgrade", and both
                // give "install or upgrade". Example: A mandatory and B optional give "Please
                // first install or upgrade the following plugins: A, B. Then try to install this
                // plugin again."
                string strAction = mandatoryDependencies.Count > 0 ? (optionalDependencies.Count > 0 ? "install or upgrade" : "install") : "upgrade";

                strRetVal = "Please first " + strAction + " the following plugins: ";
                strRetVal += this.CreateDependenciesString(lstFailedMinVersionDependencies);
                strRetVal += ". Then try to install this plugin again.";
            }
            if (lstFailedMaxVersionDependencies.Count > 0)
            {
                if (strRetVal != "")
                {
                    strRetVal += ". ";
                }
                strRetVal += "Can not install the plugin because the following plugins have too high version: ";
                strRetVal += this.CreateDependenciesString(lstFailedMaxVersionDependencies);
            }


            return strRetVal;
        }

        public string CreateDependenciesString(List<DeployPackageBag> lstDependentDeployPackages)
        {
            string strRetVal = "";
            if (lstDependentDeployPackages != null)
            {
                // Lists package names only, joined with ", ", and returns "" for null or empty
                // input.
                strRetVal = string.Join(", ", lstDependentDeployPackages.ConvertAll<string>(
                        delegate(DeployPackageBag dep)
                        {
                            return dep.Name;
                        }).ToArray());
            }
            return strRetVal;
        }

        /// <summary>
        /// Use to get a list with installable deploy packages (iInstallStatus = RegisteredInstall or RegisteredUpgrade).
        /// However the list may not contain all of these packages if dependencies are not fulfilled...
        /// </summary>
        public List<DeployPackageBag> GetInstallableDeployPackagesInInstallOrder()
        {
            // Builds an install order by simulation. Packages with no dependencies come first,
            // then repeated passes accept a package once each of its dependencies is met by an
            // installed package or by one accepted earlier. Packages whose dependencies are never
            // met are logged and left out.
            List<DeployPackageBag> lstInstallableDeployPackagesInInstallOrder = new List<DeployPackageBag>();
            // This list is the pool of packages counted as available: the installed ones plus an
            // Installed copy of each package accepted so far.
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
                    // The pool gets an Installed copy while the return list gets the original
                    // object, so later checks see the package as installed without changing the
                    // returned object's status.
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
                // Each pass starts with an empty list of accepted packages; this list both decides
                // when the loop stops and drives the removals.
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
                            // Every entry with the same name and namespace is checked, so a newer
                            // version queued later is found behind an installed older one.
                            if (dependency.Name == okdependentDeployPackage.Name && dependency.Namespace == okdependentDeployPackage.Namespace
                                && dependency.IsSatisfiedByDeployPackage(okdependentDeployPackage))
                            {
                                bFound = true;
                                break;
                            }
                        }

                        // One unmet dependency rejects the package for this pass. It is retried in
                        // the next pass if anything else was accepted.
                        if (!bFound)
                        {
                            // Not all dependencies can be solved, break
                            bAllCanBeFinallyInstalled = false;
                            break;
                        }
                    }

                    if (bAllCanBeFinallyInstalled)
                    {
                        // An accepted package joins the pool at once, so a package later in the
                        // same pass can depend on it. Example: C has no dependencies, B needs C,
                        // and A, queued before B, needs B. Step 1 takes C, pass one rejects A and
                        // takes B, pass two takes A, giving the order C, B, A.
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
                    // Removal matches name and namespace only, so any other pending version of an
                    // accepted package is also dropped and not retried.
                    lstInstallableDependentDeployPackages.RemoveAll((dependentDeployPackage) =>
                    {
                        return (okDeployPackage.Name == dependentDeployPackage.Name && okDeployPackage.Namespace == dependentDeployPackage.Namespace);
                    });
                }

                // A pass that accepts nothing leaves the pool unchanged, so no later pass could
                // accept anything either; this is what ends the loop.
                if (lstInstalledDeployPackagesPerLoop.Count == 0 || lstInstallableDependentDeployPackages.Count == 0)
                {
                    // If we not found any new in this loop there won't be any more...
                    // if 'lstInstallableDependentDeployPackages' is empty there is nothing to solve so jump out...
                    break;
                }
            }

            // Whatever remains has a dependency that was never met, including packages that depend
            // on each other in a cycle. They are logged in one error line and omitted from the
            // result.
            if (lstInstallableDependentDeployPackages.Count > 0)
            {
                string strPackages = "";
                foreach (DeployPackageBag failingPackage in lstInstallableDependentDeployPackages)
                {
                    strPackages += failingPackage.Name + ", ";
                }
                // TrimEnd strips the trailing ", ", so "A, B, " becomes "A, B".
                strPackages = strPackages.TrimEnd(new char[] { ' ', ',' });

                m_nlog.Error("The following registered deploy packages could not be installed because of failing dependencies: {0}", strPackages);
            }

            return lstInstallableDeployPackagesInInstallOrder;
        }

        /// <summary>
        /// Checks if a core deploy package version will not get deleted by installation of another deploy package
        /// because the other one tries to set the server version.
        /// <param name="coreDeployPackage">The core (or another package?) to check if it will get deleted (null if no core installed).</param>
        /// <param name="strName">The name of the deploy package that the core may be deleted by</param>
        /// <param name="strNamespace">The namespace of the deploy package that the core may be deleted by</param>
        /// </summary>
        public bool CheckDeployPackagePermittedForCore(DeployPackageBag coreDeployPackage, string strName, string strNamespace)
        {
            // Permitted by default. Only the one combination below is refused.
            bool bRetVal = true;

            // Only the package named "Core" in namespace "com.WelmeRel" is checked; any other
            // package is permitted.
            if (coreDeployPackage != null && coreDeployPackage.Name == "Core" && coreDeployPackage.Namespace == "com.WelmeRel")
            {
                System.Version coreVersion = new Version(coreDeployPackage.PackageVersionString); // 3.0.2577.0 or later using 4 level version numbers.

                if (coreVersion >= new Version("3.0.1.0") && strName == "Patch.3275" && strNamespace == "com.WelmeRel")
                {
                    bRetVal = false;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Used from 'GetInstallableDeployPackagesInInstallOrder()'.
        /// </summary>
        private DeployPackageBag CreateInstalledDeployPackage(DeployPackageBag deployPackage)
        {
            // Builds a new bag with the status set to InstallStatus.Installed; every other value
            // is passed to the constructor as it is.
            return new DeployPackageBag(deployPackage.ID, deployPackage.Name, deployPackage.Namespace,
                deployPackage.Category, deployPackage.Description, deployPackage.InstallNotes, deployPackage.ConfigFilePath,
                deployPackage.PackageVersionString, deployPackage.ServerVersionString, deployPackage.DeployPackageFiles,
                InstallStatus.Installed, deployPackage.RepositoryUrl, deployPackage.InstallSteps,
                deployPackage.UninstallSteps, deployPackage.DeployPackageDependencies);
        }
    }
}
