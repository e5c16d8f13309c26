using System;
using System.Collections.Generic;
using System.IO;
using Privitix.Web.Services;
using WelmeRel.Client;
using WelmeRel.Deploy.Command;
using WelmeRel.Deploy.Operation;
using WelmeRel.Deploy.TargetFramework;
using WelmeRel.Deploy.Audit;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using NLog;
using WelmeRel.Online;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Tcp;
using System.Threading;
using Jayrock.Json;
using Privitix.Directory.Security;
using Privitix.Serialization;
using Privitix.Web.Script.Plugin;
using Privitix.Message;
using Privitix.Configuration;
using Privitix.License;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.License;
using AuthorizationException = Privitix.Directory.Security.AuthorizationException;

namespace WelmeRel.Deploy.Web.Service
{
	/// <summary>
	/// The WCF and AJAX interface for the deployment solution.
	/// 
	/// All the methods have a iApplicationID in common. The iApplicationID is the application connection ID used for authentication.
	/// All the methods verify that the user calling the method has the permissions to call the method.
	/// Note that all the methods of this class must be public for it to be exposed as a WCF service.
	/// </summary>
    public abstract class DeployFacade : ServiceFacadeBase
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region Public methods -------------


        /// <summary>
        /// Initiates the downloading and unzipping of a deploy package.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="strRepositoryUrl">The repository URL to which the deploy package belong.</param>
        /// <param name="joRepositoryDeployPackageBag">The repository deploy package.</param>
        /// <param name="bBackupDeployPackage">Flag indicating if the deploy package should be backed-up.</param>
        public void DownloadUnzipDeployPackage(int iApplicationID, string strRepositoryUrl, JsonObject joRepositoryDeployPackageBag, bool bBackupDeployPackage)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Check that the Installer device does not have any pending commands since we don't want to queue multiple commands 
            Device deployPackageInstallerDevice = GetDeployPackageInstallerDevice();
            // Only one queued command is allowed for the installer device. A second request is
            // refused until the first leaves the Pending or InProgress state.
            if (HasPendingCommand(deployPackageInstallerDevice.ID))
            {
                throw new WelmeRelDeployException("DownloadUnzip", WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_HAS_PENDING_COMMAND);
            }

            // Only null is rejected here. An empty repository URL passes this check and fails
            // later in GetAbsoluteUrl, which requires a non-empty base.
            if (strRepositoryUrl == null)
            {
                throw new WelmeRelDeployException("Repository URL", WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_ARGUMENT_REPOSITORY_URL);
            }

            // The incoming JSON is deserialised before any package field is read. All the checks
            // below run on this typed copy.
            RepositoryDeployPackageBag repositoryDeployPackageBag = Json.Deserialize<RepositoryDeployPackageBag>(joRepositoryDeployPackageBag);
            // The support check runs only for packages that flag it. It runs before the framework,
            // platform and dependency checks, so an expired support state is reported first.
            if (repositoryDeployPackageBag.RequiresValidSupport == true)
                m_ValidateSupportState();

            // The framework validator comes from the virtual GetFrameworkValidator, so a subclass
            // can replace it.
            FrameworkValidator.AssertTargetFramework(repositoryDeployPackageBag, GetFrameworkValidator());
            PlatformStatus.AssertPlatformStatus(repositoryDeployPackageBag, new PlatformStatusDashboard());
            
            // Validate the deploy package dependencies. Only include previously installed deploy packages in the check.
            if (repositoryDeployPackageBag.DeployPackageDependencies != null)
            {
                DeploymentDependencyValidator deploymentDependencyValidator = new DeploymentDependencyValidator();

                // Missing dependencies and dependencies exceeding a maximum version are collected
                // separately. Both lists are passed together so one message reports every failure
                // at once.
                List<DeployPackageDependency> lstFailingMissingInstallDependencies = deploymentDependencyValidator.GetFailingInstallDependencies(repositoryDeployPackageBag.DeployPackageDependencies);
                List<DeployPackageDependency> lstFailingMaxVersionInstallDependencies = deploymentDependencyValidator.GetFailingMaxVersionInstallDependencies(repositoryDeployPackageBag.DeployPackageDependencies);

                // A package with a null dependency list skips validation entirely. An empty list
                // passes because both failure lists are then empty.
                if (lstFailingMissingInstallDependencies.Count > 0 || lstFailingMaxVersionInstallDependencies.Count > 0)
                {
                    string strErrorMessage = deploymentDependencyValidator.CreateFailedDependenciesErrorMessage(lstFailingMissingInstallDependencies, lstFailingMaxVersionInstallDependencies);
                    throw new WelmeRelDeployException(strErrorMessage, false);
                }
            }

            ROUTE route = GetDeployPackageInstallerRoute(iApplicationID);

            // Create unique directory for the deploy package that is going to be downloaded in the temporary directory
            string strTemporaryDownloadPath = ServerConfiguration.TempDownloadsAbsolutePath + @"\" + DateTime.UtcNow.ToString("yyyy-MM-dd") + @"\" + Guid.NewGuid().ToString();

            // This runs before the namespace and name are joined into the install directory path
            // and passed to the command builder. A name such as ".." is rejected before any
            // command is built.
            AssertDeployPackageDirectoryNames(repositoryDeployPackageBag);

            // Create the deploy packages directory
            string strDeployPackagesAbsolutePath = ServerConfiguration.DeployPackagesAbsolutePath;

            // Get the absolute download url
            string strAbsoluteDownloadUrl = GetAbsoluteUrl(strRepositoryUrl, repositoryDeployPackageBag.DownloadUrl);

            //Create the download and unzip deploy package command
            DownloadUnzipDeployPackageCmdBuilder cmdBuilderDownloadUnzipDeployPackage = new DownloadUnzipDeployPackageCmdBuilder(
                route, strAbsoluteDownloadUrl, strTemporaryDownloadPath, strDeployPackagesAbsolutePath, repositoryDeployPackageBag.Name,
                repositoryDeployPackageBag.Namespace, repositoryDeployPackageBag.PackageVersionString, repositoryDeployPackageBag.ServerVersionString, repositoryDeployPackageBag.CreateCheckSum(), bBackupDeployPackage);

            // Create the set repository URL action 
            string strDeployPackageDir = strDeployPackagesAbsolutePath + "\\" + repositoryDeployPackageBag.Namespace + "\\" + repositoryDeployPackageBag.Name;
            ScanSetRepositoryUrlOperation setRepositoryUrlOperation = new ScanSetRepositoryUrlOperation();
            List<DeployOperationParameter> lstOperationParameters = new List<DeployOperationParameter>();
            lstOperationParameters.Add(new DeployOperationParameter("ScanDirectoryPath", strDeployPackageDir));
            lstOperationParameters.Add(new DeployOperationParameter("RepositoryUrl", strRepositoryUrl));
            DeployStepBag deployStepBagSetRepositoryUrl = new DeployStepBag(setRepositoryUrlOperation.Name, setRepositoryUrlOperation.Description, lstOperationParameters);
            // The step is attached to the download command, so the installer runs it after the
            // package has been unpacked. The repository URL is then recorded on the package that
            // was just installed.
            cmdBuilderDownloadUnzipDeployPackage.AddDeployStep(deployStepBagSetRepositoryUrl);

            //Send the command to the deployment agent
            try
            {
                // Only send failures are wrapped with the download/unzip key. The validation
                // exceptions thrown above reach the caller unchanged.
                SendCommandTrusted(cmdBuilderDownloadUnzipDeployPackage);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while sending download unzip command: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SEND_DOWNLOAD_UNZIP);
            }
        }

        /// <summary>
		/// Initiates the downloading and unzipping of a deploy package for upgrade. This method will also create a set repository URL operation and a set install status operation.
		/// </summary>
		/// <param name="iApplicationID">The application connection ID</param>
		/// <param name="strRepositoryUrl">The repository URL to which the deploy package belong.</param>
		/// <param name="joRepositoryDeployPackageBag">The repository deploy package.</param>
		/// <param name="bBackupDeployPackage">Flag indicating if the deploy package should be backed-up.</param>
		public void DownloadUnzipDeployPackageForUpgrade(int iApplicationID, string strRepositoryUrl, JsonObject joRepositoryDeployPackageBag, bool bBackupDeployPackage)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Check that the Installer device does not have any pending commands since we don't want to queue multiple commands 
            Device deployPackageInstallerDevice = GetDeployPackageInstallerDevice();
            if (HasPendingCommand(deployPackageInstallerDevice.ID))
            {
                throw new WelmeRelDeployException("DownloadUnzip", WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_HAS_PENDING_COMMAND);
            }

            if (strRepositoryUrl == null)
            {
                throw new WelmeRelDeployException("Repository URL", WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_ARGUMENT_REPOSITORY_URL);
            }

            RepositoryDeployPackageBag repositoryDeployPackageBag = Json.Deserialize<RepositoryDeployPackageBag>(joRepositoryDeployPackageBag);
            if (repositoryDeployPackageBag.RequiresValidSupport == true)
                m_ValidateSupportState();

            FrameworkValidator.AssertTargetFramework(repositoryDeployPackageBag, GetFrameworkValidator());
            PlatformStatus.AssertPlatformStatus(repositoryDeployPackageBag, new PlatformStatusDashboard());

            // Validate the deploy package dependencies. Only include previously installed deploy packages in the check.
            if (repositoryDeployPackageBag.DeployPackageDependencies != null)
            {
                DeploymentDependencyValidator deploymentDependencyValidator = new DeploymentDependencyValidator();
                List<DeployPackageDependency> lstFailingMissingInstallDependencies = deploymentDependencyValidator.GetFailingInstallDependencies(repositoryDeployPackageBag.DeployPackageDependencies);
                List<DeployPackageDependency> lstFailingMaxVersionInstallDependencies = deploymentDependencyValidator.GetFailingMaxVersionInstallDependencies(repositoryDeployPackageBag.DeployPackageDependencies);

                if (lstFailingMissingInstallDependencies.Count > 0 || lstFailingMaxVersionInstallDependencies.Count > 0)
                {
                    string strErrorMessage = deploymentDependencyValidator.CreateFailedDependenciesErrorMessage(lstFailingMissingInstallDependencies, lstFailingMaxVersionInstallDependencies);
                    throw new WelmeRelDeployException(strErrorMessage, false);
                }
            }

            ROUTE route = GetDeployPackageInstallerRoute(iApplicationID);

            // Create unique directory for the deploy package that is going to be downloaded in the temporary directory
            string strTemporaryDownloadPath = ServerConfiguration.TempDownloadsAbsolutePath + @"\" + DateTime.UtcNow.ToString("yyyy-MM-dd") + @"\" + Guid.NewGuid().ToString();

            // This runs before the namespace and name reach the download/unzip command builder,
            // the same as in DownloadUnzipDeployPackage.
            AssertDeployPackageDirectoryNames(repositoryDeployPackageBag);

            // Get the absolute download url
            string strAbsoluteDownloadUrl = GetAbsoluteUrl(strRepositoryUrl, repositoryDeployPackageBag.DownloadUrl);

            //Create the download and unzip deploy package command
            DownloadUnzipDeployPackageCmdBuilder cmdBuilderDownloadUnzipDeployPackage = new DownloadUnzipDeployPackageCmdBuilder(
                route, strAbsoluteDownloadUrl, strTemporaryDownloadPath, ServerConfiguration.UpgradeDeployPackagesAbsolutePath, repositoryDeployPackageBag.Name,
                repositoryDeployPackageBag.Namespace, repositoryDeployPackageBag.PackageVersionString, repositoryDeployPackageBag.ServerVersionString, repositoryDeployPackageBag.CreateCheckSum(), bBackupDeployPackage);

            //Create the set repository URL cmd builder
            SetRepositoryUrlOperation setRepositoryUrlOperation = new SetRepositoryUrlOperation();
            List<DeployOperationParameter> lstSetRepositoryUrlOperationParameters = new List<DeployOperationParameter>();
            lstSetRepositoryUrlOperationParameters.Add(new DeployOperationParameter("RepositoryUrl", strRepositoryUrl));
            lstSetRepositoryUrlOperationParameters.Add(new DeployOperationParameter("DeployPackageName", repositoryDeployPackageBag.Name));
            lstSetRepositoryUrlOperationParameters.Add(new DeployOperationParameter("DeployPackageNamespace", repositoryDeployPackageBag.Namespace));
            DeployStepBag deployStepBagSetRepositoryUrl = new DeployStepBag(setRepositoryUrlOperation.Name, setRepositoryUrlOperation.Description, lstSetRepositoryUrlOperationParameters);
            cmdBuilderDownloadUnzipDeployPackage.AddDeployStep(deployStepBagSetRepositoryUrl);

            // Create the set install status cmd builder
            SetInstallStatusOperation setInstallStatusOperation = new SetInstallStatusOperation();
            List<DeployOperationParameter> lstSetInstallStatusOperationParameters = new List<DeployOperationParameter>();
            // The status name, not the numeric value, is sent as the parameter. Renaming the enum
            // member changes what the installer receives.
            InstallStatus installStatus = InstallStatus.Upgrading;
            string strInstallStatus = Enum.GetName(typeof(InstallStatus), installStatus);
            lstSetInstallStatusOperationParameters.Add(new DeployOperationParameter("InstallStatus", strInstallStatus));
            lstSetInstallStatusOperationParameters.Add(new DeployOperationParameter("DeployPackageName", repositoryDeployPackageBag.Name));
            lstSetInstallStatusOperationParameters.Add(new DeployOperationParameter("DeployPackageNamespace", repositoryDeployPackageBag.Namespace));
            DeployStepBag deployStepBagSetinstallStatus = new DeployStepBag(setInstallStatusOperation.Name, setInstallStatusOperation.Description, lstSetInstallStatusOperationParameters);
            // Both steps are added after the download step, in this order: the repository URL is
            // set first, then the status is set to Upgrading.
            cmdBuilderDownloadUnzipDeployPackage.AddDeployStep(deployStepBagSetinstallStatus);

            //Send the command to the deployment agent
            try
            {
                SendCommandTrusted(cmdBuilderDownloadUnzipDeployPackage);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while sending download unzip command: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SEND_DOWNLOAD_UNZIP);
            }
        }

        /// <summary>
        /// Sends the scan and set repository url command. This will register all deploy packages with their repository urls.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <returns>True if the command successfully is sent.</returns>
        public bool ScanDeployPackagesSetDefaultRepositoryUrl(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            m_nlog.Info("Scanning deploy packages, setting the default repository URL");

            bool bScanDeployPackagesSetDefaultRepositoryUrl = false;
            DirectoryInfo diDeployPackages = new DirectoryInfo(ServerConfiguration.DeployPackagesAbsolutePath);
            // When the deploy packages directory does not exist, nothing is sent and false is
            // returned without an error.
            if (diDeployPackages.Exists == true)
            {
                // Check that the Installer device does not have any pending commands since we don't want to queue multiple commands 
                Device deployPackageInstallerDevice = GetDeployPackageInstallerDevice();
                if (HasPendingCommand(deployPackageInstallerDevice.ID))
                {
                    string strInstallerDevice = "ScanDeployPackages.";
                    m_nlog.Info(strInstallerDevice);
                    throw new WelmeRelDeployException(strInstallerDevice, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_HAS_PENDING_COMMAND);
                }
                try
                {
                    ROUTE route = GetDeployPackageInstallerRoute(iApplicationID);
                    // A zero deploy package ID is passed because this command covers the whole
                    // deploy packages directory rather than one package.
                    ExecuteDeployOperationsCmdBuilder cmdBuilderExecuteDeployOperations = new ExecuteDeployOperationsCmdBuilder(route, 0);
                    cmdBuilderExecuteDeployOperations.SetDeployAction("ScanSetRepositoryUrl");

                    // Get the deploy repository URL
                    string strRepositoryUrl = "http://update.example/";
                    // The site settings cache is reset before reading, so a repository URL just
                    // saved through SaveDeployRepositoryUrl is used. The other readers of this
                    // setting below do not reset it.
                    SettingsManager.ResetSiteSettingsCache();
                    SiteSettings siteSettings = SettingsManager.GetSiteSettings();
                    if (siteSettings.ContainsValueName(SettingsKeys.DEPLOY_REPOSITORY_URL))
                    {
                        // The default URL is replaced only when the setting exists. If the stored
                        // value is not a string, "as" yields null and null is sent as the URL.
                        strRepositoryUrl = siteSettings.GetValue(SettingsKeys.DEPLOY_REPOSITORY_URL) as string;
                    }

                    // Create the scan and set repository url action
                    ScanSetRepositoryUrlOperation scanSetRepositoryUrlAction = new ScanSetRepositoryUrlOperation();
                    List<DeployOperationParameter> lstOperationParameters = new List<DeployOperationParameter>();
                    lstOperationParameters.Add(new DeployOperationParameter("ScanDirectoryPath", ServerConfiguration.DeployPackagesAbsolutePath));
                    lstOperationParameters.Add(new DeployOperationParameter("RepositoryUrl", strRepositoryUrl));
                    DeployStepBag deployStepBagScanSetRepositoryUrlAction = new DeployStepBag(scanSetRepositoryUrlAction.Name, scanSetRepositoryUrlAction.Description, lstOperationParameters);
                    cmdBuilderExecuteDeployOperations.AddDeployStep(deployStepBagScanSetRepositoryUrlAction);

                    // The flag becomes true only after the send returns. Any failure before that
                    // is rethrown, so false is returned only when the directory is missing.
                    SendCommandTrusted(cmdBuilderExecuteDeployOperations);
                    bScanDeployPackagesSetDefaultRepositoryUrl = true;
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    string strErrorMessage = string.Format("Error while scanning and setting repository url for deploy packages directory: {0}.", ex.Message);
                    m_nlog.Error(strErrorMessage);
                    throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SEND_SCAN_SET_REPOSITORY_URL);
                }
            }

            return bScanDeployPackagesSetDefaultRepositoryUrl;
        }

        /// <summary>
        /// Gets the registered deploy packages.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="bIncludeDeploySteps">Flag indicating if the deploy packages' deploy steps should be included.</param>
        /// <returns>A list of registered deploy packages</returns>
        public SerializationWrapper GetRegisteredDeployPackages(int iApplicationID, bool bIncludeDeploySteps)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                // Get deploy packages and filter out the server upgrade category
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                List<DeployPackageBag> lstDeployPackage = new List<DeployPackageBag>();
                List<DeployPackageBag> lstRegisteredDeployPackages = deployPackageManager.GetNotDeletedDeployPackages(bIncludeDeploySteps);
                // Category matching ignores case, so "ServerUpgrade" and "serverupgrade" are both
                // hidden. A package with a null Category would throw here.
                lstDeployPackage = lstRegisteredDeployPackages.FindAll(deployPackage => !deployPackage.Category.ToLower().Equals(DeployPackageCategory.ServerUpgrade.ToLower()));
                SerializationWrapper jsonWrapper = new SerializationWrapper(lstDeployPackage, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while getting registered deploy packages. Message: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_DEPLOYPACKAGES);
            }
        }

		/// <summary>
		/// Gets the installable deploy packages in install order. This method excludes the server upgrade category.
		/// </summary>
		/// <param name="iApplicationID">The application connection ID</param>
		/// <returns>The installable deploy packages in install order</returns>
		public SerializationWrapper GetInstallableDeployPackagesInInstallOrder(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                DeploymentDependencyValidator deploymentDependencyValidator = new DeploymentDependencyValidator();
                List<DeployPackageBag> lstInstallableDeployPackagesInInstallOrder = deploymentDependencyValidator.GetInstallableDeployPackagesInInstallOrder();
                // Remove all packages with upgrade category since we don't want them to be installable from the UI
                lstInstallableDeployPackagesInInstallOrder.RemoveAll(deployPackage => (deployPackage.Category.ToLower().Equals(DeployPackageCategory.ServerUpgrade.ToLower())));
                SerializationWrapper jsonWrapper = new SerializationWrapper(lstInstallableDeployPackagesInInstallOrder, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while getting installable deploy packages in install order. Message: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_INSTALLABLE_DEPLOYPACKAGES);
            }
        }

        /// <summary>
        /// Gets the registered deploy package given its ID.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="iDeployPackageID">The deploy package ID</param>
        /// <param name="bIncludeDeploySteps">Flag indicating if the deploy package's deploy steps should be included.</param>
        /// <returns>The registered deploy package with the specified id.</returns>
        public SerializationWrapper GetRegisteredDeployPackage(int iApplicationID, int iDeployPackageID, bool bIncludeDeploySteps)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                DeployPackageBag lstRegisteredDeployPackage = deployPackageManager.GetNotDeletedDeployPackage(iDeployPackageID, bIncludeDeploySteps);
                SerializationWrapper jsonWrapper = new SerializationWrapper(lstRegisteredDeployPackage, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while getting registered deploy package of ID {0}. Message: {1}", iDeployPackageID, ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_DEPLOYPACKAGE);
            }
        }

		/// <summary>
		/// Gets the registered deploy package files.
		/// </summary>
		/// <param name="iApplicationID">The application connection ID</param>
		/// <param name="iDeployPackageID">The deploy package ID</param>
		/// <returns>The deploy package files belong to the deploy package with the specified id.</returns>
        public SerializationWrapper GetDeployPackageFiles(int iApplicationID, int iDeployPackageID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                // A package that cannot be found makes the DeployPackageFiles access throw if the
                // manager returns null. That is reported under the files error key.
                DeployPackageBag deployPackageBag = deployPackageManager.GetNotDeletedDeployPackage(iDeployPackageID, false);
                SerializationWrapper jsonWrapper = new SerializationWrapper(deployPackageBag.DeployPackageFiles, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while getting deploy package files of deploy package having ID {0}. Message: {1}", iDeployPackageID, ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_DEPLOYPACKAGE_FILES);
            }
        }

        /// <summary>
        /// Scans the the script plugins to se if any scirpt plugins has been added or removed since last scan, and thus updates the registered script plugins accordingly.
        /// </summary>
        /// <param name="iApplicationID">The application ID</param>
        public void ScanScriptPlugins(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                PluginManager pluginManager = new PluginManager();

                // A scan registers plugins found on disk under the virtual path.
                // CheckDeletedPlugins then deregisters registered ones that are gone, so the two
                // calls together bring the registry in line with the folder.
                pluginManager.ScanFolder(ServerConfiguration.ScriptPluginsAbsolutePath, "~/Resources/ScriptPlugins");

                pluginManager.CheckDeletedPlugins("~/Resources/ScriptPlugins");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while scanning script plugins: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_REPOSITORY_URLS);
            }
        }

        /// <summary>
        /// Gets the registered script plugins.
        /// </summary>
        /// <param name="iApplicationID">The application ID</param>
        /// <returns>The registered script plugins</returns>
        public SerializationWrapper GetRegisteredScriptPlugins(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                PluginManager pluginManager = new PluginManager();
                List<ScriptPluginBag> lstScriptPlugin = new List<ScriptPluginBag>(pluginManager.GetPlugins());
                SerializationWrapper jsonWrapper = new SerializationWrapper(lstScriptPlugin, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while getting registered script plugins. Message: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_REGISTERED_SCRIPTPLUGINS);
            }
        }

        /// <summary>
        /// Sends the command to install the deploy package.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="iDeployPackageID">The deploy package ID</param>
        public void InstallDeployPackage(int iApplicationID, int iDeployPackageID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Check that the Installer device does not have any pending commands since we don't want to queue multiple commands 
            Device deployPackageInstallerDevice = GetDeployPackageInstallerDevice();
            if (HasPendingCommand(deployPackageInstallerDevice.ID))
            {
                string strInstallerDevice = "InstallDeployPackage";
                m_nlog.Info(strInstallerDevice);
                throw new WelmeRelDeployException(strInstallerDevice, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_HAS_PENDING_COMMAND);
            }

            try
            {
                ROUTE route = GetDeployPackageInstallerRoute(iApplicationID);
                InstallDeployPackageCmdBuilder cmdBuilderInstallDeployPackage = new InstallDeployPackageCmdBuilder(route, iDeployPackageID);
                SendCommandTrusted(cmdBuilderInstallDeployPackage);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while sending install deploy package command: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SEND_INSTALL_DEPLOYPACKAGE);
            }
        }

        /// <summary>
        /// Sends the command to upgrade the deploy package.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="iDeployPackageID">The deploy package ID</param>
        public void UpgradeDeployPackage(int iApplicationID, int iDeployPackageID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Check that the Installer device does not have any pending commands since we don't want to queue multiple commands 
            Device deployPackageInstallerDevice = GetDeployPackageInstallerDevice();
            if (HasPendingCommand(deployPackageInstallerDevice.ID))
            {
                string strInstallerDevice = "UpgradeDeployPackage";
                m_nlog.Info(strInstallerDevice);
                throw new WelmeRelDeployException(strInstallerDevice, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_HAS_PENDING_COMMAND);
            }

            try
            {
                ROUTE route = GetDeployPackageInstallerRoute(iApplicationID);
                UpgradeDeployPackageCmdBuilder cmdUpgradeInstallDeployPackage = new UpgradeDeployPackageCmdBuilder(route, iDeployPackageID);
                SendCommandTrusted(cmdUpgradeInstallDeployPackage);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while sending upgrade deploy package command: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SEND_UPGRADE_DEPLOYPACKAGE);
            }
        }

        /// <summary>
        /// Sends the command to uninstall the deploy package.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="iDeployPackageID">The deploy package ID</param>
        public void UninstallDeployPackage(int iApplicationID, int iDeployPackageID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Check that the Installer device does not have any pending commands since we don't want to queue multiple commands 
            Device deployPackageInstallerDevice = GetDeployPackageInstallerDevice();
            if (HasPendingCommand(deployPackageInstallerDevice.ID))
            {
                string strInstallerDevice = "UninstallDeployPackage";
                m_nlog.Info(strInstallerDevice);
                throw new WelmeRelDeployException(strInstallerDevice, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_HAS_PENDING_COMMAND);
            }

            try
            {
                ROUTE route = GetDeployPackageInstallerRoute(iApplicationID);
                UninstallDeployPackageCmdBuilder cmdBuilderUninstallDeployPackage = new UninstallDeployPackageCmdBuilder(route, iDeployPackageID);
                SendCommandTrusted(cmdBuilderUninstallDeployPackage);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while sending uninstall deploy package command: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SEND_UNINSTALL_DEPLOYPACKAGE);
            }
        }

        /// <summary>
        /// Gets the list of repository deploy packages given the repository URL.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="strDeployPackagesRepositoryUrl">The repository URL.</param>
        /// <returns>The list of repository deploy packages</returns>
        public SerializationWrapper GetRepositoryDeployPackages(int iApplicationID, string strDeployPackagesRepositoryUrl)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            SerializationWrapper jsonWrapper = null;
            // An empty URL is rejected here, before discovery, with the parameter-null key.
            if (String.IsNullOrEmpty(strDeployPackagesRepositoryUrl))
            {
                throw new WelmeRelDeployException("Parameter strDeployPackagesRepositoryUrl can not be null or empty", WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_PARAMETER_NULL);
            }
            try
            {
                List<RepositoryDeployPackageBag> lstDeployPackageBag = GetRepositoryDeployPackagesFromUrl(strDeployPackagesRepositoryUrl);
                jsonWrapper = new SerializationWrapper(lstDeployPackageBag, "result");
            }
            catch (WelmeRelDeployException)
            {
                throw;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while getting deploy packages from deploy package repository url {0}. Error message: {1}", strDeployPackagesRepositoryUrl, ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SEARCH_REPOSITORY);
            }
            return jsonWrapper;
        }

        /// <summary>
        /// Gets the server version string.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <returns>The server version string.</returns>
        public SerializationWrapper GetServerVersion(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            // The returned version is fixed in code and is the same string used to select the
            // repository server version.
            return new SerializationWrapper("3.0.0.2583", "result");
        }

        /// <summary>
        /// Gets the deploy packages repository URL for the current server's version. E.g. the the deploy package repository URL where the deploy packages are built for this current server version.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="strDeployRepositoryUrl">The deploy root repository URL.</param>
        /// <returns></returns>
        public SerializationWrapper GetCurrentServerVersionDeployPackagesUrl(int iApplicationID, string strDeployRepositoryUrl)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            SerializationWrapper jsonWrapper = null;
            // An empty string is rejected as well as null.
            if (String.IsNullOrEmpty(strDeployRepositoryUrl))
            {
                throw new WelmeRelDeployException("Deploy repository url can not be null.", WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_PARAMETER_NULL);
            }
            try
            {
                string strDeployPackageRepositoryUrl = CreateCurrentServerVersionDeployPackagesUrl(strDeployRepositoryUrl);
                jsonWrapper = new SerializationWrapper(strDeployPackageRepositoryUrl, "result");
            }
            catch (WelmeRelDeployException)
            {
                throw;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while creating deploy packages repository URL for the current server using repository URL {0}. Error: {1}", strDeployRepositoryUrl, ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_REPOSITORY_URLS);
            }
            return jsonWrapper;
        }

        /// <summary>
        /// Gets the deploy repository urls.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <returns>List of repository URLs</returns>
        public SerializationWrapper GetDeployRepositoryUrls(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                List<string> lstRepoURLs = deployPackageManager.GetDeployRepositoryUrls();
                SerializationWrapper jsonWrapper = new SerializationWrapper(lstRepoURLs, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while getting repository URLs: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_REPOSITORY_URLS);
            }
        }

        /// <summary>
        /// Saves the deploy repository URL.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="strRepositoryUrl">The repository URL.</param>
        public void SaveDeployRepositoryUrl(int iApplicationID, string strRepositoryUrl)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                strRepositoryUrl = AddHttpPrefixTrailingSlash(strRepositoryUrl);

                DeployPackageManager deployPackageManager = new DeployPackageManager();
                deployPackageManager.SaveDeployRepositoryUrl(strRepositoryUrl);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while saving repository URL: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SAVE_REPOSITORY_URL);
            }
        }

        /// <summary>
        /// Deletes the deploy repository URL.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <param name="strRepositoryUrl">The repository URL.</param>
        public void DeleteDeployRepositoryUrl(int iApplicationID, string strRepositoryUrl)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                // The URL is passed as given, without the normalisation used when saving. It must
                // match the stored form to remove an entry.
                deployPackageManager.DeleteDeployRepositoryUrl(strRepositoryUrl);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while deleting repository URL: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_DELETE_REPOSITORY_URL);
            }
        }

		/// <summary>
		/// Gets the deploy package installer device ID.
		/// </summary>
		/// <param name="iApplicationID">The application connection ID</param>
		/// <returns></returns>
        public SerializationWrapper GetDeployPackageInstallerDeviceID(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            Device deployPackageInstallerDevice = GetDeployPackageInstallerDevice();
            SerializationWrapper jsonWrapper = new SerializationWrapper(deployPackageInstallerDevice.ID, "result");
            return jsonWrapper;
        }


		/// <summary>
		/// Gets the upgradable deploy packages.
		/// </summary>
		/// <param name="iApplicationID">The application connection ID</param>
		/// <returns>List of upgradable deploy packages.</returns>
        public SerializationWrapper GetUpgradableDeployPackages(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                // Upgrades are always looked up in the default repository, not in the
                // site-configured one.
                string strDeployPackageRepositoryUrl = CreateCurrentServerVersionDeployPackagesUrl("http://update.example/");
                List<RepositoryDeployPackageBag> lstDeployPackageBagRepository = GetRepositoryDeployPackagesFromUrl(strDeployPackageRepositoryUrl);
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                List<DeployPackageBag> lstDeployPackageBagsRegistered = deployPackageManager.GetNotDeletedDeployPackages(false);
                // Only packages already registered and not deleted are candidates. Server upgrade
                // packages were already removed by GetRepositoryDeployPackagesFromUrl.
                List<RepositoryDeployPackageBag> lstUpgradableDeployPackages = GetUpgradableRepositoryDeployPackages(lstDeployPackageBagsRegistered, lstDeployPackageBagRepository);
                SerializationWrapper jsonWrapper = new SerializationWrapper(lstUpgradableDeployPackages, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error while getting installable deploy packages in install order. Message: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_INSTALLABLE_DEPLOYPACKAGES);
            }
        }

        /// <summary>
        /// Gets the site deploy repository URL.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <returns>The site deploy repository URL</returns>
        public SerializationWrapper GetSiteDeployRepositoryUrl(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            try
            {
                string strRepositoryUrl = "http://update.example/";
                SiteSettings siteSettings = SettingsManager.GetSiteSettings();
                if (siteSettings.ContainsValueName(SettingsKeys.DEPLOY_REPOSITORY_URL))
                {
                    strRepositoryUrl = siteSettings.GetValue(SettingsKeys.DEPLOY_REPOSITORY_URL) as string;
                }
                SerializationWrapper jsonWrapper = new SerializationWrapper(strRepositoryUrl, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error getting deploy repository URL", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_DEPLOY_REPOSITORY_URL);
            }
        }

		/// <summary>
		/// Gets the OEM deploy packages.
		/// </summary>
		/// <param name="iApplicationID">The application connection ID</param>
		/// <returns>The registered OEM deploy packages</returns>
		public SerializationWrapper GetOEMDeployPackages(int iApplicationID)
		{
			// Check that the user have the correct privleges
			if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
			try
			{
				// Get all deploy packages from the OEM folder
				string strOEMFolder = Path.Combine(ServerConfiguration.DeployAbsolutePath, "OEM");

				OEMParser oemParser = new OEMParser();
				List<OEMDeployPackage> lstOEMDeployPackages = oemParser.GetOEMDeployPackagesFromDirectory(strOEMFolder);

				// Find all registered deploy packages
				DeployPackageManager deployPackageManager = new DeployPackageManager();
				List<DeployPackageBag> lstRegisteredDeployPackages = new List<DeployPackageBag>();

				foreach (var oemDeployPackage in lstOEMDeployPackages)
				{
					DeployPackageBag deployPackageBag = deployPackageManager.GetNotDeletedDeployPackage(oemDeployPackage.Name, oemDeployPackage.Namespace, false);
					
					// OEM packages that are not registered, or are deleted, are left out instead
					// of failing the call.
					if (deployPackageBag != null)
					{
						lstRegisteredDeployPackages.Add(deployPackageBag);
					}
				}

				// Group all the deploy packages by category
				Dictionary<string, List<DeployPackageBag>> dictGroupedDeployPackages = new Dictionary<string, List<DeployPackageBag>>();

				foreach (var deployPackage in lstRegisteredDeployPackages)
				{
					// Each category becomes one key, and its list keeps the OEM folder order.
					// Category keys are case-sensitive here, unlike the server upgrade filters
					// above.
					if (!dictGroupedDeployPackages.ContainsKey(deployPackage.Category))
					{
						dictGroupedDeployPackages[deployPackage.Category] = new List<DeployPackageBag>();
					}

					dictGroupedDeployPackages[deployPackage.Category].Add(deployPackage);
				}

				SerializationWrapper jsonWrapper = new SerializationWrapper(dictGroupedDeployPackages, "result");

				return jsonWrapper;
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				string strErrorMessage = string.Format("Error getting OEM deploy packages", ex.Message);
				m_nlog.Error(strErrorMessage);
				throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_OEM_DEPLOY_PACKAGES);
			}
		}
		
		/// <summary>
        /// Gets the number of days left of support.
        /// </summary>
        /// <param name="iApplicationID">The application connection ID</param>
        /// <returns>The serialization wrapper containing the number of days left of support</returns>
        public SerializationWrapper GetSupportDaysLeft(int iApplicationID)
        {
            // Check that the user have the correct privleges
            if (GetSession(iApplicationID).CheckApplicationPrivilege("_SiteAdminUILogin") == false)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation. Require '_SiteAdminUILogin'", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            try
            {
                SupportLicenseManager supportLicenseManager = new SupportLicenseManager(ServerID.GetServerID());
                DateTime? dtExpirationDate = supportLicenseManager.GetExpirationDate();
                object oDaysLeft = null;
                if (dtExpirationDate.HasValue)
                {
                    // Only whole days count, measured from today's UTC date. For example, an
                    // expiry 3 days and 12 hours away gives 3.
                    int iDaysLeft = (dtExpirationDate.Value - DateTime.UtcNow.Date).Days;
                    // Negative values are clamped, so an expired license reports 0 and never a
                    // negative count. With no expiration date, the result stays null.
                    oDaysLeft = Math.Max(iDaysLeft, 0);
                }
                SerializationWrapper jsonWrapper = new SerializationWrapper(oDaysLeft, "result");
                return jsonWrapper;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string strErrorMessage = string.Format("Error getting support state. Message: {0}", ex.Message);
                m_nlog.Error(strErrorMessage);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_GET_SUPPORT_DAYS_LEFT);
            }
        }
        #endregion

        #region Helper methods  --------

        private List<RepositoryDeployPackageBag> GetUpgradableRepositoryDeployPackages(List<DeployPackageBag> lstRegisteredDeployPackages, List<RepositoryDeployPackageBag> lstRepositoryDeployPackages)
        {
            List<RepositoryDeployPackageBag> lstUpgradableDeployPackages = new List<RepositoryDeployPackageBag>();
            foreach (RepositoryDeployPackageBag repoDeployPackage in lstRepositoryDeployPackages)
            {
                foreach (DeployPackageBag registeredDeployPackage in lstRegisteredDeployPackages)
                {
                    // Only upgrades for the same server version are applicable
                    if (registeredDeployPackage.Name.Equals(repoDeployPackage.Name) && registeredDeployPackage.Namespace.Equals(repoDeployPackage.Namespace)
                        && registeredDeployPackage.ServerVersionString.Equals(repoDeployPackage.ServerVersionString))
                    {
                        System.Version RegisteredDeployPackageVersion = new Version(registeredDeployPackage.PackageVersionString);
                        System.Version RepositoryDeployPackageVersion = new Version(repoDeployPackage.PackageVersionString);
                        // Versions are compared as System.Version, not as strings. For example,
                        // 1.2.10 is newer than 1.2.9, although "1.2.10" sorts before "1.2.9" as
                        // text. A malformed version string makes the Version constructor throw,
                        // which fails the whole listing.
                        if (RegisteredDeployPackageVersion < RepositoryDeployPackageVersion)
                        {
                            // If the registered list held two entries matching the same repository
                            // package, that package would be added twice. Nothing here removes
                            // duplicates.
                            lstUpgradableDeployPackages.Add(repoDeployPackage);
                        }
                    }
                }
            }
            return lstUpgradableDeployPackages;
        }

        private List<RepositoryDeployPackageBag> GetRepositoryDeployPackagesFromUrl(string strDeployPackagesRepositoryUrl)
        {
            DeployPackageManager deployPackageManager = new DeployPackageManager();
            List<RepositoryDeployPackageBag> lstDeployPackages = null;
            lstDeployPackages = new List<RepositoryDeployPackageBag>(deployPackageManager.DiscoverRepositoryDeployPackages(strDeployPackagesRepositoryUrl));
            // Remove all packages with upgrade category since we don't want them to be installable from the UI
            lstDeployPackages = lstDeployPackages.FindAll(repositoryDeployPackage => !(repositoryDeployPackage.Category.ToLower().Equals(DeployPackageCategory.ServerUpgrade.ToLower())));
            return lstDeployPackages;
        }
        
		/// <summary>
		/// Creates the current server version deploy packages URL by parsing the repsitory.xml at the specified repository URL.
		/// 
		/// Example: The strDeployRepositoryUrl could be http://192.168.1.200/gg3/Deploy/Output/ which contains a repository.xml and different deploy package for different versions of the server. The correct URL
        ///	for the current server version would the be http://192.168.1.200/gg3/Deploy/Output/100.102.9800/ - /OEM/ - etc.
		/// 
		/// The repository XML is of the following form:
		/// 
		///	<repository>
		///		<serverVersion version="2.6.7999.0" deployPackages="http://192.168.1.200/gg3/Deploy/Output/2.6.7999/deployPackages.json" />
		///		<serverVersion version="3.0.6000.0" deployPackages="http://192.168.1.200/gg3/Deploy/Output/3.0.6000/deployPackages.json" />
		///		<serverVersion version="3.0.8000.0" deployPackages="http://192.168.1.200/gg3/Deploy/Output/3.0.8000/deployPackages.json" />
		///		<serverVersion version="X.Y.Z.N" deployPackages="http://repositoryserver/Deploy/Output/X.Y.Z.N/deployPackages.json" />
		///	</repository>
		/// </summary>
		/// <param name="strDeployRepositoryUrl">The deploy repository URL</param>
		/// <returns>The deploy packages URL for the current server version.</returns>
        private string CreateCurrentServerVersionDeployPackagesUrl(string strDeployRepositoryUrl)
        {
            // This must equal a serverVersion version attribute in repository.xml exactly, or the
            // lookup fails.
            string strCurrentServerVersion = "3.0.0.2583";
            strDeployRepositoryUrl = AddHttpPrefixTrailingSlash(strDeployRepositoryUrl);
            DeployPackageManager deployPackageManager = new DeployPackageManager();
            RepositoryServerVersionBag repositoryServerVersionBag = null;

            List<RepositoryServerVersionBag> lstRepositoryServerVersions = deployPackageManager.DiscoverRepositoryServerVersions(strDeployRepositoryUrl);

            // An empty repository.xml is reported separately from "version not listed", so the two
            // cases give different messages under the same language key.
            if (lstRepositoryServerVersions.Count == 0)
            {
                throw new WelmeRelDeployException("No server versions found at repository URL " + strDeployRepositoryUrl, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_REPOSITORY_SERVER_VERSION_NOT_FOUND);
            }
            // The match is an exact string match against the hard-coded server version. A
            // repository that lists the same version in another form, such as with fewer parts, is
            // not found.
            repositoryServerVersionBag = lstRepositoryServerVersions.Find(serverVersionBag => strCurrentServerVersion.Equals(serverVersionBag.VersionString));
            if (repositoryServerVersionBag == null)
            {
                throw new WelmeRelDeployException("Could not find a server version for the current server version " + strCurrentServerVersion + " at deploy repository URL " + strDeployRepositoryUrl, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_REPOSITORY_SERVER_VERSION_NOT_FOUND);
            }
            // A relative DeployPackagesUrl is resolved against the normalised repository URL. An
            // absolute one is used as is.
            return GetAbsoluteUrl(strDeployRepositoryUrl, repositoryServerVersionBag.DeployPackagesUrl);
        }

		/// <summary>
		/// Gets the deploy package installer route.
		/// </summary>
		/// <param name="iApplicationID">The application connection ID</param>
		/// <returns>The installer route to the device used to install deploy packages</returns>
        private ROUTE GetDeployPackageInstallerRoute(int iApplicationID)
        {
            // Create a command to the deployment device
            Device deployPackageInstallerDevice = GetDeployPackageInstallerDevice();
            // Commands are addressed to the installer device over TCP. The application ID is
            // carried in the route for the caller's connection.
            ROUTE route = new ROUTE("device", deployPackageInstallerDevice.ID.ToString(), "tcp", iApplicationID);
            return route;
        }

		/// <summary>
		/// Gets the deploy package installer device.
		/// </summary>
		/// <returns>The device used to install and manage deploy packages</returns>
        private Device GetDeployPackageInstallerDevice()
        {
            // The installer device is found by its fixed name, owned by the deploy package
            // installer system user. Every queue check and every route uses this same device.
            GateUser systemUser = new WelmeRel.Online.GateUser();
            systemUser.LoadByUsername(User.DEPLOYPACKAGEINSTALLER_USERNAME);
            Device deployPackageInstallerDevice = new WelmeRel.Online.Directory.Device();
            deployPackageInstallerDevice.LoadByNameAndOwner("_DEPLOYPACKAGEINSTALLERDEVICE", systemUser);
            return deployPackageInstallerDevice;
        }

		/// <summary>
		/// This method checks if the device has any pending commands in its queue.
		/// </summary>
		/// <param name="iDeviceID">The device ID.</param>
		/// <returns>True if the device has any pending commands in its queue. False otherswise.</returns>
        private bool HasPendingCommand(int iDeviceID)
        {
            bool hasPendingCommand = false;
            try
            {
                //Get the status of the command queue
                CmdQueueStatusCmdBuilder cmdBuilder = new CmdQueueStatusCmdBuilder("device", iDeviceID, true);
                WelmeRelClientCmd ggClient = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                GenericCmd cmdRet = null;
                try
                {
                    // The queue status is read over the NMEA TCP port using the system account,
                    // separately from the trusted connection used to send commands.
                    ggClient.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                    cmdRet = ggClient.CmdToServer(cmdBuilder);
                }
                finally
                {
                    ggClient.Disconnect();
                }

                //Get the number of commands in the queue
                string strDeliveryStatus = GetCommandFieldValue(cmdRet, "STATUS");
                // A missing STATUS field leaves hasPendingCommand false, so an empty queue reply
                // allows a new command to be sent.
                if (strDeliveryStatus != null)
                {
                    // Enum.Parse throws on an unknown status text. That exception is caught below
                    // and reported as a queue-status failure, not as "no pending command".
                    DeliveryStatus deliveryStatus = (DeliveryStatus)Enum.Parse(typeof(DeliveryStatus), strDeliveryStatus);
                    // Only Pending and Queued block a new command. Any other status lets the
                    // next install, upgrade or download be queued.
                    if (deliveryStatus == DeliveryStatus.Pending || deliveryStatus == DeliveryStatus.Queued)
                    {
                        hasPendingCommand = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw new WelmeRelDeployException(ex.Message, WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_SEND_CMDQUEUESTATUS);
            }
            return hasPendingCommand;
        }

		/// <summary>
		/// Gets the command field value for a specific command field. The command being handled must be the _CmdQueueStatus command.
		/// </summary>
		/// <param name="cmdRet">The CMD ret.</param>
		/// <param name="strCommandQueueField">The command queue field.</param>
		/// <returns></returns>
        private string GetCommandFieldValue(GenericCmd cmdRet, string strCommandQueueField)
        {
            string strCommandFieldValue = null;
            // The field lookup relies on the reply layout of _CmdQueueStatus. Any other command is
            // rejected instead of being scanned for a field of the same name.
            if (cmdRet.Command != "_CmdQueueStatus")
            {
                throw new ArgumentException(String.Format("Require command:'_CmdQueueStatus'"));
            }
            Sentence sen = null;
            int i = 0;
            FRVAL val = null;
            // Sentences are read by index until ToSentence returns null. Non-FRVAL sentences are
            // skipped, and the first FRVAL whose name matches case-insensitively wins.
            while ((sen = cmdRet.ToSentence(i)) != null)
            {
                if (FRVAL.IsFRVAL(sen))
                {
                    val = new FRVAL(sen);
                    // Both sides are upper-cased, so "status" and "STATUS" are treated as the same
                    // field.
                    if (val.Name.ToUpper().Equals(strCommandQueueField.ToUpper()))
                    {
                        strCommandFieldValue = val.Value;
                        break;
                    }
                }
                i++;
            }
            // This returns null when no matching field exists, and the caller then treats the
            // queue as having nothing pending.
            return strCommandFieldValue;
        }

        /// <summary>
        /// Gets the absolute URL. If strCheckUrl is an absolute URL (that is absolute check is starst with example http:// or https:// ) it will simply be returned.
        /// If strCheckUrl is a relative url, for example /Deploy/Output/repository.xml, the returned value will be the deploy package repository server address and the relative url 
        /// until the site root e.g. http://repositoryserver/Deploy/Output/repository.xml
        /// </summary>
        /// <param name="strCheckUrl">The url that will be check to see if it is an absolute url.</param>
        /// <returns>The absolute URL.</returns>
        private string GetAbsoluteUrl(string strCheckUrl)
        {
            string strDeployRepositoryUrl = "http://update.example/";
            SiteSettings siteSettings = SettingsManager.GetSiteSettings();
            if (siteSettings.ContainsValueName(SettingsKeys.DEPLOY_REPOSITORY_URL))
            {
                strDeployRepositoryUrl = siteSettings.GetValue(SettingsKeys.DEPLOY_REPOSITORY_URL) as string;
            }
            return GetAbsoluteUrl(strDeployRepositoryUrl, strCheckUrl);
        }

        /// <summary>
		/// Gets the absolute URL. If strCheckUrl is an absolute URL (that is absolute check is starts with example http:// or https:// ) it will simply be returned.
		/// If strCheckUrl is a relative url, for example /Deploy/Output/repository.xml, the returned value will be the deploy package repository server address and the relative url 
		/// until the site root e.g. http://repositoryserver/Deploy/Output/repository.xml
		/// </summary>
		/// <param name="strBaseUrl">The base url used for creating absolute url when the url to check is a relative url.</param>
		/// <param name="strCheckUrl">The url that will be check to see if it is an absolute url.</param>
		/// <returns>The absolute URL.</returns>
		private string GetAbsoluteUrl(string strBaseUrl, string strCheckUrl)
        {
            string strAbsoluteUrl = strCheckUrl;
            // The target URL is checked before the base URL, so when both are empty the error
            // names the target.
            if (string.IsNullOrEmpty(strCheckUrl))
            {
                throw new WelmeRelDeployException("Target url can not be null or empty",WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_INVALID_REPOSITORY_URL);
            }
            if (string.IsNullOrEmpty(strBaseUrl))
            {
                throw new WelmeRelDeployException("Base url can not be null or empty", WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_INVALID_REPOSITORY_URL);
            }
            if (!strCheckUrl.StartsWith(@"http://") && !strCheckUrl.StartsWith(@"https://"))
            {
                strAbsoluteUrl = strBaseUrl + strCheckUrl;
                m_nlog.Trace("The target url was relative. Using base URL to create absolute URL {0}", strAbsoluteUrl);
            }
            return strAbsoluteUrl;
        }

        /// <summary>
		/// Adds http:// to url begining if not added. Also adds / to url end if not exists.
		/// </summary>
		/// <param name="strDeployPackagesRepositoryUrl">The deploy packages repository URL.</param>
		/// <returns>The formatted URL.</returns>
		private string AddHttpPrefixTrailingSlash(string strDeployPackagesRepositoryUrl)
        {
            //Add http prefix if not there.
            if (!strDeployPackagesRepositoryUrl.StartsWith(@"http://") && !strDeployPackagesRepositoryUrl.StartsWith(@"https://"))
            {
                // This also runs on null input, where StartsWith would throw. In
                // SaveDeployRepositoryUrl that is caught and reported as a save failure.
                strDeployPackagesRepositoryUrl = @"http://" + strDeployPackagesRepositoryUrl;
            }
            //Add / at end if not there
            if (!strDeployPackagesRepositoryUrl.EndsWith(@"/"))
            {
                strDeployPackagesRepositoryUrl = strDeployPackagesRepositoryUrl + @"/";
            }
            return strDeployPackagesRepositoryUrl;
        }

        /// <summary>
        /// Ensures the deploy package name and namespace are each a single directory name.
        /// </summary>
        /// <param name="repositoryDeployPackageBag">The repository deploy package.</param>
        private static void AssertDeployPackageDirectoryNames(RepositoryDeployPackageBag repositoryDeployPackageBag)
        {
            // Both parts are checked because both are joined into the deploy package directory
            // path and passed to the installer command. Either one failing rejects the package.
            if (!IsSingleDirectoryName(repositoryDeployPackageBag.Namespace) || !IsSingleDirectoryName(repositoryDeployPackageBag.Name))
            {
                throw new WelmeRelDeployException("Invalid deploy package name or namespace", false);
            }
        }

        private static bool IsSingleDirectoryName(string strName)
        {
            // A null or empty name is accepted here rather than rejected. The path built from it
            // then simply lacks that level.
            if (string.IsNullOrEmpty(strName))
            {
                return true;
            }
            // A name counts as one directory level only if Path.GetFileName leaves it unchanged,
            // so it has no directory separator, and it is not "." or "..". For example, "Tools"
            // passes, while "a\\b" (GetFileName gives "b") and ".." fail. This keeps Namespace and
            // Name from leading the package path outside the deploy packages directory.
            return strName == Path.GetFileName(strName) && strName != "." && strName != "..";
        }

		/// <summary>
		/// Handle the error thrown by the WelmeRel client.
		/// </summary>
		/// <param name="client">The WelmeRel client.</param>
		/// <param name="ex">The exception.</param>
		private void ggClient_Error(WelmeRelClient client, Exception ex)
        {
            m_nlog.Error("WelmeRelClient error. Message: {0}", ex.Message);
        }

        #endregion

        protected GenericCmd SendCommandTrusted(FRCMD cmd)
        {
            GenericCmd cmdRet = null;
            try
            {
                WelmeRelClientTrust ggClient = new WelmeRelClientTrust();
                // The managed thread ID appears in every log line so that connect, send and
                // disconnect can be matched for one request under IIS.
                m_nlog.Info(string.Format("IIS Thread ID {0} WelmeRelClientTrust connect trusted", System.Threading.Thread.CurrentThread.ManagedThreadId));

                ggClient.ConnectTrusted();
                m_nlog.Info(string.Format("IIS Thread ID {0} WelmeRelClientTrust sending command {1}, {2}", System.Threading.Thread.CurrentThread.ManagedThreadId, cmd.Command, DateTime.UtcNow.ToString("s")));

                cmdRet = ggClient.CmdToServer(cmd);
                // Disconnect is reached only when the send succeeds. When the send throws, the
                // error is logged and rethrown without this call.
                ggClient.Disconnect();
                m_nlog.Info(string.Format("IIS Thread ID {0} WelmeRelClientTrust disconnected {1}, {2}", System.Threading.Thread.CurrentThread.ManagedThreadId, cmd.Command, DateTime.UtcNow.ToString("s")));
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                // This rethrows with "throw;" so the caller's handler sees the original exception
                // type and message.
                throw;
            }
            return cmdRet;
        }

        private void m_ValidateSupportState()
        {
            try
            {
                SupportLicenseManager supportLicenseManager = new SupportLicenseManager(ServerID.GetServerID());
                DateTime? don = supportLicenseManager.GetExpirationDate();
                // The check is inclusive, so support ending today already counts as expired. For
                // example, an expiry of today's UTC date blocks the install. A null expiry date
                // passes, so a server with no recorded expiration is not blocked.
                if (don != null && don <= DateTime.UtcNow.Date)
                {
                    throw new WelmeRelDeployException("Valid support is required for installing/updating this package", false);
                }
            }
            catch (WelmeRelDeployException)
            {
                throw;
            }
            catch (Exception ex)
            {
                m_nlog.Error(string.Format("Error while validating support state: {0}", ex.Message));
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }


        protected virtual IFrameworkValidator GetFrameworkValidator()
        {
            // Subclasses can override this to supply a different framework validator to both
            // download methods.
            return new FrameworkValidator();
        }
    }
}
