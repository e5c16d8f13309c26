using System;
using System.Collections.Generic;
using WelmeRel.Deploy.DAO;
using System.IO;
using System.Net;
using Privitix.Configuration;
using NLog;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Allows interaction with deploy packages.
    /// </summary>
    public class DeployPackageManager
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Registers the deploy packages found in a directory tree, after marking the packages of that directory as deleted.
        /// </summary>
        /// <param name="strDirectoryPath">The path of a directory to search for deploy packages.
        /// Any directory path is allowed (absoulte or relative to the server installation directory).</param>
        public void ScanFolder(string strDirectoryPath)
        {
            if (String.IsNullOrEmpty(strDirectoryPath))
                throw new ArgumentException("Directory path must not be null or empty");

            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();

            // Trailing slashes are removed so the later EndsWith check against "Namespace\Name"
            // can match, and so the path passed to MarkDeployPackageAsDeleted has one form whether
            // or not the caller added a separator.
            strDirectoryPath = strDirectoryPath.TrimEnd(new char[] { '\\', '/' });

            //mark as deleted
            daoDeployPackageWriter.MarkDeployPackageAsDeleted(strDirectoryPath);

            DirectoryInfo directoryInfo = new DirectoryInfo(strDirectoryPath);
            foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.xml"))
            {
                m_nlog.Trace("Parsing {0}", fileInfo.FullName);

                try
                {
                    DeployPackageBag deployPackageBag = null;

                    // A file that is not a deploy package description throws InvalidDataException,
                    // which is swallowed here so the scan moves on to the next XML file without
                    // logging it.
                    try
                    {
                        deployPackageBag = DeployPackageConfigParser.ParseDeployPackage(fileInfo.FullName);
                    }
                    catch (InvalidDataException)
                    {
                    }

                    if (deployPackageBag != null)
                    {
                        // A package is registered only when the scanned directory path ends with
                        // its own namespace and name joined by a backslash, for example
                        // "...\Acme\Tools" for namespace "Acme" and name "Tools". A config file
                        // copied into any other folder is logged and skipped. The separator is
                        // hard-coded, so only backslash paths can match.
                        if (!strDirectoryPath.EndsWith(deployPackageBag.Namespace + "\\" + deployPackageBag.Name))
                        {
                            m_nlog.Info("Skipping deploy package name {0} namespace {1} since its config file was found in a location different than expected: {2}", deployPackageBag.Name, deployPackageBag.Namespace, fileInfo.FullName);
                        }
                        else
                        {
                            daoDeployPackageWriter.RegisterDeployPackage(deployPackageBag);
                        }
                    }
                }
                catch (Exception exception)
                {
                    m_nlog.InfoException(exception.GetType().ToString(), exception);
                }
            }

            // Recursion descends depth-first into every subdirectory. Each recursive call first
            // marks that subdirectory's packages as deleted, then registers the ones found again.
            foreach (DirectoryInfo di in directoryInfo.GetDirectories())
            {
                try
                {
                    // The child path is built with a backslash. Because each call trims trailing
                    // separators, a parent path ending in a slash does not produce a doubled
                    // separator.
                    ScanFolder(strDirectoryPath + "\\" + di.Name);
                }
                catch (Exception exception)
                {
                    m_nlog.InfoException(exception.GetType().ToString(), exception);
                }
            }
        }

        /// <summary>
        /// Registers a deploy package bag to database.
        /// </summary>
        /// <param name="deployPackageBag">The deploy package bag to register.</param>
        public void RegisterDeployPackage(DeployPackageBag deployPackageBag)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.RegisterDeployPackage(deployPackageBag);
        }

        /// <summary>
        /// Discovers the local deploy package.
        /// </summary>
        /// <param name="strDirectoryPath">The path of the directory to scan for deploy packages.</param>
        /// <returns>The newly discovered deploy package, which is not registered in local database.</returns>
        public DeployPackageBag DiscoverLocalDeployPackage(string strDirectoryPath)
        {
            // Returns the first XML file in this directory only, with no recursion, that parses as
            // a package and sits in its expected "Namespace\Name" folder. Returns null when none
            // matches.
            DeployPackageBag discoveredDeployPackageBag = null;

            DirectoryInfo directoryInfo = new DirectoryInfo(strDirectoryPath);
            foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.xml"))
            {
                m_nlog.Debug("Parsing {0}", fileInfo.FullName);

                try
                {
                    try
                    {
                        DeployPackageBag deployPackageBag = DeployPackageConfigParser.ParseDeployPackage(fileInfo.FullName);
                        // Unlike ScanFolder, this check uses the file's own directory rather than
                        // the argument path, so a trailing slash on the argument does not matter.
                        if (deployPackageBag != null && fileInfo.DirectoryName.EndsWith(Path.Combine(deployPackageBag.Namespace, deployPackageBag.Name)))
                        {
                            discoveredDeployPackageBag = deployPackageBag;
                        }
                        else if (deployPackageBag != null)
                        {
                            m_nlog.Info("Skipping deploy package name {0} namespace {1} since its config file was found in a location different than expected: {2}", deployPackageBag.Name, deployPackageBag.Namespace, fileInfo.FullName);
                        }
                    }
                    catch (InvalidDataException)
                    {
                    }
                    
                    // The loop stops at the first match, so any later XML files in the folder are
                    // never parsed.
                    if (discoveredDeployPackageBag != null)
                        break;
                }
                catch (Exception exception)
                {
                    m_nlog.InfoException(exception.GetType().ToString(), exception);
                }
            }

            return discoveredDeployPackageBag;
        }

        /// <summary>
        /// Discovers the local out of place deploy package.
        /// </summary>
        /// <param name="strDirectoryPath">The path of the directory to scan for deploy packages.</param>
        /// <returns>The newly discovered deploy packages, which are not registered in local database.</returns>
        public DeployPackageBag DiscoverLocalOutOfPlaceDeployPackage(string strDirectoryPath)
        {
            // Same as DiscoverLocalDeployPackage, but without the location check: the first XML
            // file that parses as a package is returned wherever it lies.
            DeployPackageBag discoveredDeployPackageBag = null;

            DirectoryInfo directoryInfo = new DirectoryInfo(strDirectoryPath);
            foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.xml"))
            {
                m_nlog.Debug("Parsing {0}", fileInfo.FullName);

                try
                {
                    try
                    {
                        DeployPackageBag deployPackageBag = DeployPackageConfigParser.ParseDeployPackage(fileInfo.FullName);
                        discoveredDeployPackageBag = deployPackageBag;
                    }
                    catch (InvalidDataException)
                    {
                    }

                    if (discoveredDeployPackageBag != null)
                        break;
                }
                catch (Exception exception)
                {
                    m_nlog.InfoException(exception.GetType().ToString(), exception);
                }
            }

            return discoveredDeployPackageBag;
        }

        /// <summary>
        /// Gets the deploy package installation status.
        /// </summary>
        /// <param name="strName">The name of a deploy package.</param>
        /// <param name="strNamespace">The namespace of a deploy package.</param>
        /// <returns>The status.</returns>
        public InstallStatus GetDeployPackageStatus(string strName, string strNamespace)
        {
            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            return daoDeployPackageReader.GetDeployPackageStatus(strName, strNamespace);
        }

        /// <summary>
        /// Gets all registered deploy package bags. Only columns from the the DeployPackage database 
        /// table are populated: ID, Name, Namespace, InstallStatus, ConfigFilePath and RepositoryUrl. All files for each deploy package 
        /// are ignored (Files property will be an empty list).
        /// </summary>
        /// <param name="bIncludeDeploySteps">Specify true to include all the install and uninstall steps for each deploy package by parsing the config file. 
        /// The config file path is registered in the database when deploy package is created/discovered and stored in the ConfigFilePath field in 
        /// DeployPackage database table.</param>
        /// <returns>A new list of deploy package bags.</returns>
        public List<DeployPackageBag> GetNotDeletedDeployPackages(bool bIncludeDeploySteps)
        {
            // Packages whose config file is missing, has no path, or cannot be parsed are logged
            // and left out. The returned list can therefore be shorter than the database result
            // when steps are included.
            List<DeployPackageBag> lstDeployPackageBag = new List<DeployPackageBag>();

            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            List<DeployPackageBag> lstDeployPackageBagTemp = daoDeployPackageReader.GetNotDeletedDeployPackages();

            if (bIncludeDeploySteps)
            {
                foreach (DeployPackageBag deployPackageBag in lstDeployPackageBagTemp)
                {
                    try
                    {
                        lstDeployPackageBag.Add(IncludeDeploySteps(deployPackageBag));
                    }
                    catch (WelmeRelDeployException ex)
                    {
                        m_nlog.Error(ex.ToString());
                    }
                    catch (InvalidDataException ex)
                    {
                        m_nlog.Error(ex.ToString());
                    }
                }
            }
            else
            {
                // Without steps, the list from the DAO is returned as is rather than copied.
                lstDeployPackageBag = lstDeployPackageBagTemp;
            }

            return lstDeployPackageBag;
        }

        /// <summary>
        /// Gets the deploy package file bag. Only columns from the the DeployPackageFile database table are populated.
        /// </summary>
        /// <param name="iDeployPackageFileID">The ID of the deploy package file.</param>
        /// <returns>The deploy package file bag.</returns>
        public DeployPackageFileBag GetDeployPackageFile(int iDeployPackageFileID)
        {
            DeployPackageFileReaderDAO daoDeployPackageFileReader = new DeployPackageFileReaderDAO();
            return daoDeployPackageFileReader.GetDeployPackageFile(iDeployPackageFileID);
        }

        /// <summary>
        /// Gets the list of deploy package file bags. Only columns from the the DeployPackageFile database table are populated.
        /// </summary>
        /// <param name="lstDeployPackageFileIDs">The ID's of the deploy package files.</param>
        /// <returns>The list of deploy package file bags.</returns>
        public List<DeployPackageFileBag> GetDeployPackageFiles(List<int> lstDeployPackageFileIDs)
        {
            DeployPackageFileReaderDAO daoDeployPackageFileReader = new DeployPackageFileReaderDAO();
            return daoDeployPackageFileReader.GetDeployPackageFiles(lstDeployPackageFileIDs);
        }

        /// <summary>
        /// Gets the deploy package bag, having a certain deploy package ID. Only columns from the the DeployPackage
        /// database table are populated: ID, Name, Namespace, InstallStatus, ConfigFilePath and RepositoryUrl. All files for each deploy package 
        /// are ignored (Files property will be an empty list). If deploy package is not found in database or has IsDeleted = 1 then null is returned.
        /// </summary>
        /// <param name="bIncludeDeploySteps">Specify true to include all the install and uninstall steps for each deploy package by parsing the config file. 
        /// The config file path is registered in the database when deploy package is created/discovered and stored in the ConfigFilePath field in 
        /// DeployPackage database table.</param>
        /// <returns>A new deploy package bag.</returns>
        public DeployPackageBag GetNotDeletedDeployPackage(int iDeployPackageID, bool bIncludeDeploySteps)
        {
            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            DeployPackageBag deployPackageBag = daoDeployPackageReader.GetNotDeletedDeployPackage(iDeployPackageID);

            // IncludeDeploySteps throws ArgumentException on null, so asking for steps for an ID
            // that is not found or is deleted throws instead of returning null.
            if (bIncludeDeploySteps)
                deployPackageBag = IncludeDeploySteps(deployPackageBag);

            return deployPackageBag;
        }

        /// <summary>
        /// Gets the deploy package bag, having a certain deploy package name and deploy package namespace. Only columns from the the DeployPackage
        /// database table are populated: ID, Name, Namespace, InstallStatus, ConfigFilePath and RepositoryUrl. All files for each deploy package 
        /// are ignored (Files property will be an empty list). If deploy package is not found in database or has IsDeleted = 1 then null is returned.
        /// </summary>
        /// <param name="strDeployPackageName">The name of the deploy package.</param>
        /// <param name="strDeployPackageNamespace">The namespace of the deploy package.</param>
        /// <param name="bIncludeDeploySteps">Specify true to include all the install and uninstall steps for each deploy package by parsing the config file. 
        /// The config file path is registered in the database when deploy package is created/discovered and stored in the ConfigFilePath field in 
        /// DeployPackage database table.</param>
        /// <returns>A new deploy package bag.</returns>
        public DeployPackageBag GetNotDeletedDeployPackage(string strDeployPackageName, string strDeployPackageNamespace, bool bIncludeDeploySteps)
        {
            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            DeployPackageBag deployPackageBag = daoDeployPackageReader.GetNotDeletedDeployPackage(strDeployPackageName, strDeployPackageNamespace);

            // As in the ID overload, a missing or deleted package combined with
            // bIncludeDeploySteps throws instead of returning null.
            if (bIncludeDeploySteps)
                deployPackageBag = IncludeDeploySteps(deployPackageBag);

            return deployPackageBag;
        }

        /// <summary>
        /// Gets the deploy package bag, having a certain deploy package ID. Only columns from the the DeployPackage
        /// database table are populated: ID, Name, Namespace, InstallStatus, ConfigFilePath and RepositoryUrl. All files for each deploy package 
        /// are ignored (Files property will be an empty list). If deploy package is not found in database then null is returned.
        /// </summary>
        /// <param name="bIncludeDeploySteps">Specify true to include all the install and uninstall steps for each deploy package by parsing the config file. 
        /// The config file path is registered in the database when deploy package is created/discovered and stored in the ConfigFilePath field in 
        /// DeployPackage database table.</param>
        /// <returns>A new deploy package bag.</returns>
        public DeployPackageBag GetDeployPackage(int iDeployPackageID, bool bIncludeDeploySteps)
        {
            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            DeployPackageBag deployPackageBag = daoDeployPackageReader.GetDeployPackage(iDeployPackageID);

            // When bIncludeDeploySteps is true, a missing package throws instead of returning
            // null.
            if (bIncludeDeploySteps)
                deployPackageBag = IncludeDeploySteps(deployPackageBag);

            return deployPackageBag;
        }

        /// <summary>
        /// Gets all registered deploy packages, including deleted, not deleted, pending installation, installed, failed installation, failed uninstallation.
        /// </summary>
        /// <param name="bIncludeDeploySteps">Specify true to include all the install and uninstall steps for each deploy package by parsing the config file. 
        /// The config file path is registered in the database when deploy package is created/discovered and stored in the ConfigFilePath field in 
        /// DeployPackage database table.</param>
        /// <returns>A new list of deploy package bags.</returns>
        public List<DeployPackageBag> GetDeployPackages(bool bIncludeDeploySteps)
        {
            // Packages whose steps cannot be loaded are logged and left out of the result, as in
            // GetNotDeletedDeployPackages.
            List<DeployPackageBag> lstDeployPackageBag = new List<DeployPackageBag>();

            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            List<DeployPackageBag> lstDeployPackageBagTemp = daoDeployPackageReader.GetDeployPackages();

            if (bIncludeDeploySteps)
            {
                foreach (DeployPackageBag deployPackageBag in lstDeployPackageBagTemp)
                {
                    try
                    {
                        lstDeployPackageBag.Add(IncludeDeploySteps(deployPackageBag));
                    }
                    catch (WelmeRelDeployException ex)
                    {
                        m_nlog.Error(ex.ToString());
                    }
                    catch (InvalidDataException ex)
                    {
                        m_nlog.Error(ex.ToString());
                    }
                }
            }
            else
            {
                lstDeployPackageBag = lstDeployPackageBagTemp;
            }

            return lstDeployPackageBag;
        }

        /// <summary>
        /// Gets the deploy package bag, having a certain deploy package name and deploy package namespace. Only columns from the the DeployPackage
        /// database table are populated: ID, Name, Namespace, InstallStatus, ConfigFilePath and RepositoryUrl. All files for each deploy package 
        /// are ignored (Files property will be an empty list). If deploy package is not found in database then null is returned.
        /// </summary>
        /// <param name="strDeployPackageName">The name of the deploy package.</param>
        /// <param name="strDeployPackageNamespace">The namespace of the deploy package.</param>
        /// <param name="bIncludeDeploySteps">Specify true to include all the install and uninstall steps for each deploy package by parsing the config file. 
        /// The config file path is registered in the database when deploy package is created/discovered and stored in the ConfigFilePath field in 
        /// DeployPackage database table.</param>
        /// <returns>A new deploy package bag.</returns>
        public DeployPackageBag GetDeployPackage(string strDeployPackageName, string strDeployPackageNamespace, bool bIncludeDeploySteps)
        {
            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            DeployPackageBag deployPackageBag = daoDeployPackageReader.GetDeployPackage(strDeployPackageName, strDeployPackageNamespace);

            // When bIncludeDeploySteps is true, a missing package throws instead of returning
            // null.
            if (bIncludeDeploySteps)
                deployPackageBag = IncludeDeploySteps(deployPackageBag);

            return deployPackageBag;
        }

        /// <summary>
        /// Gets the installed deploy packages, which point to a certain deploy package bag as dependency.
        /// </summary>
        /// <param name="strDeployPackageName">The name of the source deploy package.</param>
        /// <param name="strDeployPackageNamespace">The namespace of the source deploy package.</param>
        /// <param name="strMinPackageVersion">The minimum package version of the source deploy package.</param>
        /// <returns>The list of dependent deploy package bags.</returns>
        public List<DeployPackageBag> GetInstalledNotDeletedDependentDeployPackages(string strDeployPackageName, string strDeployPackageNamespace, string strMinPackageVersion)
        {
            List<DeployPackageBag> lstDependentDeployPackageBag = new List<DeployPackageBag>();

            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            List<DeployPackageBag> lstDependentDeployPackageBagTemp = daoDeployPackageReader.GetNotDeletedDependentDeployPackages(strDeployPackageName, strDeployPackageNamespace, strMinPackageVersion);

            // A null result from the DAO gives an empty list. Dependents that are not deleted but
            // are pending or failed are filtered out here, leaving only those with status
            // Installed.
            if (lstDependentDeployPackageBagTemp != null)
            {
                lstDependentDeployPackageBag = lstDependentDeployPackageBagTemp.FindAll(delegate(DeployPackageBag dependentDeployPackage)
                {
                    return dependentDeployPackage.InstallStatus == InstallStatus.Installed;
                });
            }

            return lstDependentDeployPackageBag;
        }

        public List<DeployPackageBag> GetDeployPackagesHavingNonUniqueDestinationFileRows()
        {
            DeployPackageReaderDAO daoDeployPackageReader = new DeployPackageReaderDAO();
            return daoDeployPackageReader.GetDeployPackagesHavingNonUniqueDestinationFileRows();
        }

        /// <summary>
        /// Sets the deploy package install status.
        /// </summary>
        /// <param name="strDeployPackageName">The name of a deploy package.</param>
        /// <param name="strDeployPackageNamespace">The namespace of a deploy package.</param>
        /// <param name="installStatus">The install status.</param>
        public void SetDeployPackageInstallStatus(string strDeployPackageName, string strDeployPackageNamespace, InstallStatus installStatus)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackageInstallStatus(strDeployPackageName, strDeployPackageNamespace, installStatus);
        }

        /// <summary>
        /// Sets the server version of a deploy package.
        /// </summary>
        /// <param name="iDeployPackageID">The deploy package ID.</param>
        /// <param name="strDeployPackageServerVersion">The server version to set. Can be null.</param>
        public void SetDeployPackageServerVersion(int iDeployPackageID, string strDeployPackageServerVersion)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackageServerVersion(iDeployPackageID, strDeployPackageServerVersion);
        }

        /// <summary>
        /// Sets the package version of a deploy package.
        /// </summary>
        /// <param name="iDeployPackageID">The deploy package ID.</param>
        /// <param name="strDeployPackagePackageVersion">The package version to set. Can be null.</param>
        public void SetDeployPackagePackageVersion(int iDeployPackageID, string strDeployPackagePackageVersion)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackagePackageVersion(iDeployPackageID, strDeployPackagePackageVersion);
        }

        /// <summary>
        /// Sets the repository URL of a deploy package.
        /// </summary>
        /// <param name="iDeployPackageID">The deploy package ID.</param>
        /// <param name="strRepositoryUrl">The repository URL. Can be null.</param>
        public void SetDeployPackageRepositoryUrl(int iDeployPackageID, string strRepositoryUrl)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackageRepositoryUrl(iDeployPackageID, strRepositoryUrl);
        }

        public void SetDeployPackageFileDestinationExistedInitally(List<int> lstDeployPackageFileIDs)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackageFileDestinationExistedInitally(lstDeployPackageFileIDs);
        }

        /// <summary>
        /// Sets deploy package file IsCopied = 1 and DestinationRefCount = DestinationRefCount +1
        /// </summary>
        /// <param name="lstDeployPackageFileIDs">The ID's of the deploy package files.</param>
        public void SetDeployPackageFilesCopiedIncreaseRefCount(List<int> lstDeployPackageFileIDs)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackageFilesCopiedIncreaseRefCount(lstDeployPackageFileIDs);
        }

        /// <summary>
        /// Sets deploy package file IsCopied = 0 and DestinationRefCount = DestinationRefCount - 1
        /// </summary>
        /// <param name="lstDeployPackageFileIDs">The ID's of the deploy package files.</param>
        public void SetDeployPackageFilesNotCopiedDecreaseRefCount(List<int> lstDeployPackageFileIDs)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackageFilesNotCopiedDecreaseRefCount(lstDeployPackageFileIDs);
        }

        /// <summary>
        /// Updates the destination root directory path for deploy package files.
        /// </summary>
        /// <param name="strDestinationRootDirectoryPath">The destination root directory path (filter).</param>
        /// <param name="strDestinationRootRelativeFilePath">The destination root relative file path (filter).</param>
        /// <param name="strNewDestinationRootDirectoryPath">The new destination root directory path (what to set).</param>
        public void UpdateDestinationRootDirectoryPath(string strDestinationRootDirectoryPath, string strDestinationRootRelativeFilePath, string strNewDestinationRootDirectoryPath)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.UpdateDestinationRootDirectoryPath(strDestinationRootDirectoryPath, strDestinationRootRelativeFilePath, strNewDestinationRootDirectoryPath);
        }

        /// <summary>
        /// Sets the install notes of a deploy package.
        /// </summary>
        /// <param name="iDeployPackageID">The deploy package ID.</param>
        /// <param name="strInstallNotes">The install notes to set.</param>
        public void SetDeployPackageInstallNotes(int iDeployPackageID, string strInstallNotes)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackageInstallNotes(iDeployPackageID, strInstallNotes);
        }

        /// <summary>
        /// Sets the description of a deploy package
        /// </summary>
        /// <param name="iDeployPackageID">The deploy package ID.</param>
        /// <param name="strDescription">The description to set.</param>
        public void SetDeployPackageDescription(int iDeployPackageID, string strDescription)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.SetDeployPackageDescription(iDeployPackageID, strDescription);
        }

        /// <summary>
        /// Deletes all deploy package files for a deploy package ID.
        /// </summary>
        /// <param name="iDeployPackageID">The deploy package ID.</param>
        public void DeleteDeployPackageFiles(int iDeployPackageID)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.DeleteDeployPackageFiles(iDeployPackageID);
        }

        /// <summary>
        /// Deletes the deploy package.
        /// </summary>
        /// <param name="iDeployPackageID">The database ID of the deploy package to delete.</param>
        public void DeleteDeployPackage(int iDeployPackageID)
        {
            DeployPackageWriterDAO daoDeployPackageWriter = new DeployPackageWriterDAO();
            daoDeployPackageWriter.DeleteDeployPackage(iDeployPackageID);
        }

        /// <summary>
        /// Gets all the available deploy packages in a deploy packages directory.
        /// All xml files found directly in the directory specified will be scanned for
        /// deploy package XML definitions. 
        /// Recursively scan of subdirectories will be performed.
        /// </summary>
        /// <param name="strDeployPackagesDirectoryPath">The deploy packages directory path (full path or relative path to this assembly).</param>
        /// <returns>A list of DeployPackageBag's.</returns>
        public List<DeployPackageBag> DiscoverLocalDeployPackages(string strDeployPackagesDirectoryPath)
        {
            m_nlog.Trace("Searching for deploy packages in directory {0}", strDeployPackagesDirectoryPath);

            // Unlike ScanFolder, this method does not change the database. It only collects the
            // packages found, and it throws if the root directory is missing. Subdirectory
            // failures are logged, and their packages are left out.
            if (String.IsNullOrEmpty(strDeployPackagesDirectoryPath))
                throw new Exception("Deploy packages directory path can not be null or empty");

            DirectoryInfo directoryInfo = new DirectoryInfo(strDeployPackagesDirectoryPath);

            if (!directoryInfo.Exists)
                throw new Exception("Deploy packages directory path does not exist.");

            List<DeployPackageBag> lstDeployPackageBag = new List<DeployPackageBag>();

            foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.xml"))
            {
                m_nlog.Info("Parsing {0}", fileInfo.FullName);

                try
                {
                    DeployPackageBag deployPackageBag = DeployPackageConfigParser.ParseDeployPackage(fileInfo.FullName);
                    if (deployPackageBag != null)
                    {
                        // Only config files inside a "Namespace\Name" directory are returned,
                        // matching the rule used when registering.
                        if (fileInfo.DirectoryName.EndsWith(Path.Combine(deployPackageBag.Namespace, deployPackageBag.Name)))
                        {
                            lstDeployPackageBag.Add(deployPackageBag);
                        }
                        else
                        {
                            m_nlog.Info("Skipping deploy package {0} since its config file was found in a location different than expected: {1}", deployPackageBag.Name, fileInfo.FullName);
                        }
                    }
                }
                catch (InvalidDataException)
                {
                }
                catch (Exception exception)
                {
                    m_nlog.ErrorException(exception.GetType().ToString(), exception);
                }
            }

            foreach (DirectoryInfo di in directoryInfo.GetDirectories())
            {
                try
                {
                    // Recursion depth follows the directory tree. Each level checks that its
                    // directory exists, but a recursive call that fails is caught below and
                    // logged.
                    List<DeployPackageBag> lstDeployPackageBagTemp = new List<DeployPackageBag>(DiscoverLocalDeployPackages(strDeployPackagesDirectoryPath + "\\" + di.Name));
                    lstDeployPackageBag.AddRange(lstDeployPackageBagTemp);
                }
                catch (Exception exception)
                {
                    m_nlog.InfoException(exception.GetType().ToString(), exception);
                }
            }

            return lstDeployPackageBag;
        }

        /// <summary>
        /// Gets the list of available server versions at a certain repository.
        /// </summary>
        /// <param name="strDeployRepositoryUrl">The URL address to a deploy repository.</param>
        /// <returns>A list of RepositoryServerVersionBag's</returns>
        public List<RepositoryServerVersionBag> DiscoverRepositoryServerVersions(string strDeployRepositoryUrl)
        {
            string strTmpDeployRepositoryServerVersionsUrl = strDeployRepositoryUrl;
            // The server-list query string is appended only when the URL ends with "/". Any other
            // URL is requested exactly as given, so it must already hold its own query.
            if (strDeployRepositoryUrl.EndsWith("/"))
            {
                string strServerVersionsPath = "?action=getserverlist&csver=3.0.0.2583";
                strTmpDeployRepositoryServerVersionsUrl = strDeployRepositoryUrl + strServerVersionsPath;
            }

            List<RepositoryServerVersionBag> lstRepositoryServerVersionBag = null;

            m_nlog.Info("Creating HttpWebRequest to URL {0}", strTmpDeployRepositoryServerVersionsUrl);
            try
            {
                HttpWebRequest request = (HttpWebRequest)(HttpWebRequest.Create(strTmpDeployRepositoryServerVersionsUrl));
                using (HttpWebResponse response = (HttpWebResponse)(request.GetResponse()))
                {
                    lstRepositoryServerVersionBag = DeployPackageConfigParser.ParseServerVersionsXml(strTmpDeployRepositoryServerVersionsUrl, response.GetResponseStream());
                }
            }
            catch (WebException ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strError = String.Format("Error when searching for server versions at repository URL {0}: {1}", strTmpDeployRepositoryServerVersionsUrl, ex.ToString());
                m_nlog.Error(strError);
                // Only WebException is wrapped into WelmeRelDeployException. Parse errors from the
                // response propagate unchanged.
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_REPOSITORY_WEB_REQUEST);
            }

            return lstRepositoryServerVersionBag;
        }

        /// <summary>
        /// Gets the list of available deploy packages at a certain repository.
        /// </summary>
        /// <param name="strRepositoryXmlUrl">The URL address to the deploy-repository.xml file.</param>
        /// <returns>A list of RepositoryDeployPackageBag's</returns>
        public List<RepositoryDeployPackageBag> DiscoverRepositoryDeployPackages(string strRepositoryXmlUrl)
        {
            List<RepositoryDeployPackageBag> lstRepositoryDeployPackageBag = null;

            m_nlog.Info("Creating HttpWebRequest to URL {0}", strRepositoryXmlUrl);
            try
            {
                HttpWebRequest request = (HttpWebRequest)(HttpWebRequest.Create(strRepositoryXmlUrl));
                // Caching is disabled so a repository list that has changed is always fetched
                // fresh. The server-version request above does not set this.
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                using (HttpWebResponse response = (HttpWebResponse)(request.GetResponse()))
                {
                    lstRepositoryDeployPackageBag = DeployPackageConfigParser.ParseRepositoryXml(strRepositoryXmlUrl, response.GetResponseStream());
                }
            }
            catch (WebException ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strError = String.Format("Error when searching for deploy packages at repository URL {0}: {1}", strRepositoryXmlUrl, ex.ToString());
                m_nlog.Error(strError);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_REPOSITORY_WEB_REQUEST);
            }

            return lstRepositoryDeployPackageBag;
        }

        /// <summary>
        /// Gets the list of available deploy packages, which match the current server version.
        /// </summary>
        /// <param name="strRepositoryXmlUrl">The URL address to the root of the deploy-repository.xml file.</param>
        /// <returns>A list of RepositoryDeployPackageBag's</returns>
        public List<RepositoryDeployPackageBag> DiscoverServerUpgrade(string strRepositoryXmlUrl)
        {
            // Unlike DiscoverRepositoryDeployPackages, web errors are not caught or wrapped here
            // and reach the caller as WebException.
            List<RepositoryDeployPackageBag> lstRepositoryDeployPackageBag = null;

            HttpWebRequest request = (HttpWebRequest)(HttpWebRequest.Create(strRepositoryXmlUrl));
            request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            using (HttpWebResponse response = (HttpWebResponse)(request.GetResponse()))
            {
                lstRepositoryDeployPackageBag = DeployPackageConfigParser.ParseRepositoryXml(strRepositoryXmlUrl, response.GetResponseStream());
            }

            return lstRepositoryDeployPackageBag;
        }

        /// <summary>
        /// Gets deploy repository addresses.
        /// </summary>
        /// <returns>A list of deploy repository addresses.</returns>
        public List<string> GetDeployRepositoryUrls()
        {
            DeployRepositoryUrlWriterDAO daoDeployRepositoryUrlWriter = new DeployRepositoryUrlWriterDAO();
            return daoDeployRepositoryUrlWriter.GetDeployRepositoryUrls();
        }

        /// <summary>
        /// Saves a deploy repository URL to database, 
        /// which will be read during the next call to GetDeployRepositoryUrls.
        /// If the URL already exists in the database then no operation takes place.
        /// </summary>
        /// <param name="strRepositoryUrl">The deploy repository URL.</param>
        public void SaveDeployRepositoryUrl(string strRepositoryUrl)
        {
            DeployRepositoryUrlWriterDAO daoDeployRepositoryUrlWriter = new DeployRepositoryUrlWriterDAO();
            daoDeployRepositoryUrlWriter.SaveDeployRepositoryUrl(strRepositoryUrl);
        }

        /// <summary>
        /// Deletes a deploy repository URL from database, 
        /// from which will be read during the next call to GetDeployRepositoryUrls.
        /// If the URL already does not exist in the database then no operation takes place.
        /// </summary>
        /// <param name="strRepositoryUrl">The deploy repository URL.</param>
        public void DeleteDeployRepositoryUrl(string strRepositoryUrl)
        {
            DeployRepositoryUrlWriterDAO daoDeployRepositoryUrlWriter = new DeployRepositoryUrlWriterDAO();
            daoDeployRepositoryUrlWriter.DeleteDeployRepositoryUrl(strRepositoryUrl);
        }

        /// <summary>
        /// Include install/uninstall DeploySteps from the config file.
        /// </summary>
        /// <param name="deployPackageBag">The deploy package bag to include DeploySteps in.</param>
        /// <returns>A new deploy package bag with install and uninstall steps included.</returns>
        private DeployPackageBag IncludeDeploySteps(DeployPackageBag deployPackageBag)
        {
            if (deployPackageBag == null)
                throw new ArgumentException("deployPackageBag can not be null.");

            FileInfo fileInfo = null;

            List<DeployStepBag> lstInstallSteps = new List<DeployStepBag>();
            List<DeployStepBag> lstUninstallSteps = new List<DeployStepBag>();

            string strTempConfigFilePath = deployPackageBag.ConfigFilePath;

            if (strTempConfigFilePath == null)
                throw new WelmeRelDeployException(String.Format("Config file path was null for deploy package {0}.", deployPackageBag.Name));

            // A relative config path from the database is resolved against the server installation
            // root rather than the process working directory.
            strTempConfigFilePath = Path.IsPathRooted(strTempConfigFilePath) ? strTempConfigFilePath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, strTempConfigFilePath);

            fileInfo = new FileInfo(strTempConfigFilePath);

            if (!fileInfo.Exists)
                throw new WelmeRelDeployException(String.Format("Could not include deploy steps for deploy package {0} because deploy package config file does not exist at path {1}. Database registered config file path: {2}",
                    deployPackageBag.Name, strTempConfigFilePath, deployPackageBag.ConfigFilePath));

            lstInstallSteps = DeployPackageConfigParser.ParseInstallSteps(fileInfo.FullName);
            lstUninstallSteps = DeployPackageConfigParser.ParseUninstallSteps(fileInfo.FullName);

            // A new bag is returned and the input is left unchanged. Every field is carried over
            // and only the install and uninstall step lists are replaced.
            return new DeployPackageBag(deployPackageBag.ID,
                                deployPackageBag.Name,
                                deployPackageBag.Namespace,
                                deployPackageBag.Category,
                                deployPackageBag.Description,
                                deployPackageBag.InstallNotes,
                                deployPackageBag.ConfigFilePath,
                                deployPackageBag.PackageVersionString,
                                deployPackageBag.ServerVersionString,
                                deployPackageBag.DeployPackageFiles,
                                deployPackageBag.InstallStatus,
                                deployPackageBag.RepositoryUrl,
                                lstInstallSteps,
                                lstUninstallSteps,
                                deployPackageBag.DeployPackageDependencies);
        }
    }
}
