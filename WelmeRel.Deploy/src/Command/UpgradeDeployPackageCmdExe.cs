using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Reflection;
using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// This command upgrades a deploy package.
	/// </summary>
	[Loadable(Installable = true, Description = "Upgrades a deploy package as a series of deploy steps.")]
	public class UpgradeDeployPackageCmdExe : ExecuteDeployOperationsCmdBase
	{
		public override bool RequiresAck
		{
			get
			{
				return true;
			}
		}

		public override string Name
		{
			get { return "_UpgradeDeployPackage"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		public override Privitix.Message.QueueExecuteMode QueueExecuteMode
		{
			get { return Privitix.Message.QueueExecuteMode.DoNotCare; }
		}

		protected override List<DeployPackageDeploySteps> CreateDeployPackagesDeploySteps()
		{
			try
			{
				var deployPackagesDeploySteps = new List<DeployPackageDeploySteps>();

				var deployPackageManager = new DeployPackageManager();

				// Get the deploy package ID for this command instance.
				int iDeployPackageID = GetCurrentCommandDeployPackageID();

				// Get the deploy package.
				var deployPackageBag = deployPackageManager.GetDeployPackage(iDeployPackageID, true /* include install/uninstall steps*/);

				// Check that there are any install steps.
				if (deployPackageBag != null && deployPackageBag.InstallSteps.Count > 0)
                {
                    // Create a DeployPackageDeploySteps and add it to DeploySteps. Later more DeployStepBag can be added.
                    var deployPackageDeploySteps = new DeployPackageDeploySteps();
                    deployPackageDeploySteps.DeployPackageID = iDeployPackageID;
                        
					DeployStepBag upgradeSupportStateStep = CreateValidateSupportStateStep(ValidateSupportStateOperation.OperationType.UPGRADE);
                    deployPackageDeploySteps.DeploySteps.Add(upgradeSupportStateStep);

					// Add a step to check that the device installation can be continued. (The CreateSetInstallStatusStep can not fail.)
					DeployStepBag checkDeploymentDeployStep = CreateValidateDeploymentStateStep();
					deployPackageDeploySteps.DeploySteps.Add(checkDeploymentDeployStep);
					
					// Add upgrade dependency check step.
					string upgradedDeployPackagePath = 
						ServerConfiguration.UpgradeDeployPackagesAbsolutePath + @"\" +
						deployPackageBag.Namespace + @"\" + deployPackageBag.Name;
					DeployStepBag upgradeDependenciesValidatedDeployStep = CreateValidateConfigFileInstallDependenciesStep(upgradedDeployPackagePath);
					deployPackageDeploySteps.DeploySteps.Add(upgradeDependenciesValidatedDeployStep);
					
					// Add installation state step.
					DeployStepBag setInstallStatusUpgradingDeployStep = CreateSetInstallStatusStep(InstallStatus.Upgrading, deployPackageBag);
					deployPackageDeploySteps.DeploySteps.Add(setInstallStatusUpgradingDeployStep);
						
					// Add uninstall steps.
					if(deployPackageBag.UninstallSteps.Count > 0)
					{
						// Use the uninstall steps in the deploy package to be upgraded.
						foreach(DeployStepBag deployStep in deployPackageBag.UninstallSteps)
						{
							deployPackageDeploySteps.DeploySteps.Add(deployStep);
						}
					}
					else if(deployPackageBag.Category.ToLower().Equals(DeployPackageCategory.ServerUpgrade.ToLower()) ||
						deployPackageBag.Category.ToLower().Equals(DeployPackageCategory.Core.ToLower()))
					{
						// Special case:
						// Setting the inconsistency flag now will result in the following workflow.
						// 1. When the files are copied, WelmeRel restarts and upgrades a way that is currently always unknown.
						//    This is due to the fact that WelmeRel does not know what parts of WelmeRel that will be upgraded.
						// 2. Set inconsistency flag and let the monitor fix it.
						DeployStepBag setFilesCopiedUpgradeInconsistencyDeployStep = CreateSetDeployPackageFilesCopiedFlagWithRefCountStep("false");
						// The flag value is passed as the string "false", not a bool.
						deployPackageDeploySteps.DeploySteps.Add(setFilesCopiedUpgradeInconsistencyDeployStep);
					}

					// Add a deploy step to copy all files in the deploy package.
					DeployStepBag copyDirectoryDeployStep = CreateCopyDirectoryStep(deployPackageBag);
					// The version and description steps come after the copy and scan steps, and
					// the package's install steps come after all of them.
					deployPackageDeploySteps.DeploySteps.Add(copyDirectoryDeployStep);

					// Add a deploy step to delete the deploy packages files in the database for the deploy package to be upgraded.
					DeployStepBag deleteDbDeployPackageFiles = CreateDeleteDbDeployPackageFilesStep();
					deployPackageDeploySteps.DeploySteps.Add(deleteDbDeployPackageFiles);

					// Add a deploy step to scan all files in the deploy package.
					DeployStepBag scanDeployPackageDirectoryDeployStep = CreateScanDeployPackageDirectoryStep(deployPackageBag);
					deployPackageDeploySteps.DeploySteps.Add(scanDeployPackageDirectoryDeployStep);

					// Add a deploy step to set the install notes.
					DeployStepBag setInstallNotesDeployStep = CreateSetInstallNotesStep(null);
					deployPackageDeploySteps.DeploySteps.Add(setInstallNotesDeployStep);

					// Add a deploy step to set the deploy package description.
					DeployStepBag setDeployPackageDescriptionDeployStep = CreateSetDescriptionStep(null);
					deployPackageDeploySteps.DeploySteps.Add(setDeployPackageDescriptionDeployStep);

					// Add a deploy step to set the deploy package package version.
					DeployStepBag setDeployPackagePackageVersionDeployStep = CreateSetDeployPackagePackageVersionStep();
					// The server version step must stay just before the install steps: on a
					// re-upgrade, the steps after it are the ones that can be replaced.
					deployPackageDeploySteps.DeploySteps.Add(setDeployPackagePackageVersionDeployStep);

					// Add a deploy step to set the deploy package server version.
					DeployStepBag setDeployPackageServerVersionDeployStep = CreateSetDeployPackageServerVersionStep();
					deployPackageDeploySteps.DeploySteps.Add(setDeployPackageServerVersionDeployStep);
						
					// Add deploy steps.							
					foreach(DeployStepBag deployStep in deployPackageBag.InstallSteps)
					{
						deployPackageDeploySteps.DeploySteps.Add(deployStep);
					}

					// NOTE: This step needs to be run last because all deployPackageCommands that run after this one can fail.
					DeployStepBag setInstallStatusUpgradedDeployStep = CreateSetInstallStatusStep(InstallStatus.Installed, deployPackageBag);
					// The final status is Installed, not a separate upgraded status.
					deployPackageDeploySteps.DeploySteps.Add(setInstallStatusUpgradedDeployStep);

					deployPackagesDeploySteps.Add(deployPackageDeploySteps);
				}
				return deployPackagesDeploySteps;
			}
			catch(Privitix.DAO.NotFoundException e)
			{
				// Any missing package is reported here under the no-install-steps language key,
				// not as package not found.
				throw new WelmeRelDeployException(
					WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_NO_INSTALL_STEPS + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR +
					e.Message);
			}
		}

		/// <summary>
		/// WORKAROUND variant. See matching install command equivalent for explanation. 
		/// Creates legacy upgrade steps if no serialized deploy steps file was found.
		/// </summary>
        public override DeploySteps CreateCommandDeployStepsFromFile()
        {
            DeploySteps deploySteps = base.CreateCommandDeployStepsFromFile();

            // WORKAROUND. The deploy steps to be executed are in an XML file (serialized DeploySteps) generated by the server. 
            // Normally this file should always exist but during the switch to this serialized version it can happen that it does not exist.
            // This case happens if the deploy command instance was created by an older version of WelmeRel.Deploy.dll which might create other (older) deploy steps.
            // This can only occur during the first switch to the serialized version, e.g. 2.1.0(.x) --> 2.1.1(.x). 
            // Any subsequent 2.1.1(.x) --> 2.1.1(.y) switches will work properly.
            if (deploySteps == null)
            {
                m_nlog.Info("Base command did not find DeploySteps XML file. Checking for WelmeRel.Deploy.dll upgrade case.");

                // Check for switch to serialized deploy steps DLL.
                bool bIsFirstTimeUpgradeSteps = GetIsSwitchToSerializedDeployStepsVersion();
                if (bIsFirstTimeUpgradeSteps)
                {
                    m_nlog.Info("Creating legacy steps for WelmeRel.Deploy.dll upgrade case.");

                    // Get the deploy package ID for this command instance.
                    int iDeployPackageID = GetCurrentCommandDeployPackageID();

                    DeployPackageDeploySteps deployPackageDeploySteps = CreateLegacyDeployPackageUpgradeSteps(iDeployPackageID);
                    if (deployPackageDeploySteps != null)
                    {
                        deploySteps = new DeploySteps();
                        deploySteps.DeployPackagesDeploySteps.Add(deployPackageDeploySteps);
                    }
                    else
                    {
                        string strErrorMessage = string.Format("Could not create legacy deploy steps during upgrade for deploy package ID {0} command ID {1}",
                            iDeployPackageID, ID);
                        m_nlog.Error(strErrorMessage);
                        throw new WelmeRelDeployException(strErrorMessage);
                    }
                }
            }
            return deploySteps;
        }

        /// <summary>
        /// Checks if new upgrade steps were detected during re-upgrade. If the step before the given index is the
        /// SetDeployPackageServerVersionOperation step and the currently created deploy steps differ from the given ones,
        /// the steps following SetDeployPackageServerVersionOperation in the newly created steps are returned.
        /// </summary>
        /// <returns>The replacement deploy steps, or null if the deploy steps should not be replaced.</returns>
        protected override List<DeployStepBag> GetReplacementDeployPackageDeployStepsAfterStepIndex(DeployPackageDeploySteps deployPackageDeploySteps, int iDeployPackageStepIndex)
        {
            List<DeployStepBag> deploySteps = null;
            // The index refers to the next step to run, so the step that just finished is the one
            // before it. An index of 0 or 1 never replaces anything.
            int iStepIndex = iDeployPackageStepIndex - 1;
            if (iStepIndex > 0 && deployPackageDeploySteps != null
                && deployPackageDeploySteps.DeploySteps.Count > iStepIndex)
            {
                SetDeployPackageServerVersionOperation setServerVersionOperation = new SetDeployPackageServerVersionOperation();
                DeployStepBag deployStepBag = deployPackageDeploySteps.DeploySteps[iStepIndex];
                if (deployStepBag.Name == setServerVersionOperation.Name)
                {
                    // The steps are rebuilt from current data so that changed install steps on the
                    // server can be detected.
                    List<DeployPackageDeploySteps> devicePackageInstallSteps = CreateDeployPackagesDeploySteps();
                    if (devicePackageInstallSteps.Count == 1)
                    {
                        DeployPackageDeploySteps devicePackageInstallStepsInstalled = devicePackageInstallSteps[0];
                        // The whole stored set is compared with the rebuilt one; only when they
                        // differ are the remaining steps replaced.
                        if (!deployPackageDeploySteps.Equals(devicePackageInstallStepsInstalled))
                        {
                            m_nlog.Info("New install steps were detected during upgrade of deploy package ID {0} name {1}. Replacing the future deploy steps of the UpgradeDeployPackageCmdExe ID {2}.",
                                deployPackageDeploySteps.DeployPackageID, deployPackageDeploySteps.DeployPackageName, ID);
                            deploySteps = GetUpgradeStepsIncludingInstallSteps(devicePackageInstallStepsInstalled);
                        }
                    }
                }
            }
            return deploySteps;
        }

        protected virtual List<DeployStepBag> GetUpgradeStepsIncludingInstallSteps(DeployPackageDeploySteps deployPackageDeploySteps)
        {
            List<DeployStepBag> deploySteps = null;
            SetDeployPackageServerVersionOperation setServerVersionOperation = new SetDeployPackageServerVersionOperation();
            if (deployPackageDeploySteps != null && deployPackageDeploySteps.DeploySteps != null
                && deployPackageDeploySteps.DeploySteps.Count > 0)
            {
                for (int i = 0; i < deployPackageDeploySteps.DeploySteps.Count; i++)
                {
                    if (deployPackageDeploySteps.DeploySteps[i].Name == setServerVersionOperation.Name
                        && deployPackageDeploySteps.DeploySteps.Count > i + 1)
                    {
                        // Everything after the first server version step is taken. For example, 12
                        // steps with the server version step at index 8 give GetRange(9, 3), that
                        // is, steps 9 to 11.
                        deploySteps = deployPackageDeploySteps.DeploySteps.GetRange(i + 1, deployPackageDeploySteps.DeploySteps.Count - 1 - i);
                        break;
                    }
                }
            }
            return deploySteps;
        }

        /// <summary>
        /// WORKAROUND part. For description, see where this function is called.
        /// Checks if the server deploy package being upgraded contains WelmeRel.Deploy.dll. In that case, the deploy steps should
        /// be built from the install and uninstall steps of the deploy package. 
        /// Currently. this check is performed after ColdCopyNMEAServiceFiles, which can only occur if the 
        /// upgrade went successful meaning that the deploy steps serialized file is there so the base command found it. 
        /// </summary>
        /// <returns>True if the server deploy package contains WelmeRel.Deploy.dll during the ColdCopyNMEAServiceFiles operation.</returns>
        public virtual bool GetIsSwitchToSerializedDeployStepsVersion()
        {
            bool bIsSwitch = false;

            string strDeployOperation = GetCurrentInstallerDeviceDeployOperation();
            // The package is only looked up while ColdCopyNMEAServiceFiles is the current
            // operation; at any other operation this returns false.
            if (strDeployOperation == "ColdCopyNMEAServiceFiles")
            {
                // Get the deploy package ID for this command instance.
                int iDeployPackageID = GetCurrentCommandDeployPackageID();

                DeployPackageManager deployPackageManager = new DeployPackageManager();

                // Get the deploy package. Wait with deploy step creation due to network load and so that we can create the most
                // appropriate deploy steps out of the current ones.
                DeployPackageBag deployPackageBag = deployPackageManager.GetDeployPackage(iDeployPackageID, false);

                DeployPackageFileBag deployPackageFileWelmeRelDeployDll = deployPackageBag.DeployPackageFiles.Find(
                    delegate(DeployPackageFileBag dpf) { return dpf.DestinationRootRelativeFilePath == "WelmeRel.Deploy.dll"; });

                if (deployPackageFileWelmeRelDeployDll != null)
                {
                    m_nlog.Info("Copying WelmeRel.Deploy.dll. Assuming this is the first switch to XML serialized deploy steps.");
                    bIsSwitch = true;
                }
            }
            return bIsSwitch;
        }

        /// <summary>
        /// WORKAROUND part. This is a duplicate of CreateDeployPackagesDeploySteps except that it will use
        /// GetDeployPackage(x, true) to include install & uninstall steps from the installer database.
        /// 
        /// Creates the deploy package deploy steps used during an upgrade.
        /// </summary>
        private DeployPackageDeploySteps CreateLegacyDeployPackageUpgradeSteps(int iDeployPackageID)
        {
            DeployPackageManager deployPackageManager = new DeployPackageManager();

            try
            {
                // Null is returned when the package has no install steps, and the caller then
                // raises an error.
                DeployPackageDeploySteps deployPackageDeploySteps = null;

                // Get the deploy package. This time include install/uninstall steps.
                DeployPackageBag deployPackageBag = deployPackageManager.GetDeployPackage(iDeployPackageID, true);

                // Check that there are any install steps.
                if (deployPackageBag != null && deployPackageBag.InstallSteps.Count > 0)
                {
                    // Create a DeployPackageDeploySteps and add it to DeploySteps which will be the result from this function. Later more DeployStepBag can be added.
                    deployPackageDeploySteps = new DeployPackageDeploySteps();
                    deployPackageDeploySteps.DeployPackageID = iDeployPackageID;

                    // Add upgrade dependency check step.
                    string strUpgradedDeployPackagePath =
                        ServerConfiguration.UpgradeDeployPackagesAbsolutePath + @"\" +
                        deployPackageBag.Namespace + @"\" + deployPackageBag.Name;
                    DeployStepBag upgradeDependenciesValidatedDeployStep = CreateValidateConfigFileInstallDependenciesStep(strUpgradedDeployPackagePath);
                    deployPackageDeploySteps.DeploySteps.Add(upgradeDependenciesValidatedDeployStep);

                    // Add installation state step.
                    DeployStepBag setInstallStatusUpgradingDeployStep = CreateSetInstallStatusStep(InstallStatus.Upgrading, deployPackageBag);
                    deployPackageDeploySteps.DeploySteps.Add(setInstallStatusUpgradingDeployStep);

                    // Add uninstall steps.
                    if (deployPackageBag.UninstallSteps.Count > 0)
                    {
                        // Use the uninstall steps in the deploy package to be upgraded.
                        foreach (DeployStepBag deployStep in deployPackageBag.UninstallSteps)
                        {
                            deployPackageDeploySteps.DeploySteps.Add(deployStep);
                        }
                    }
                    else if (deployPackageBag.Category.ToLower().Equals(DeployPackageCategory.ServerUpgrade.ToLower()) ||
                        deployPackageBag.Category.ToLower().Equals(DeployPackageCategory.Core.ToLower()))
                    {
                        // Special case:
                        // Setting the inconsistency flag now will result in the following workflow.
                        // 1. When the files are copied, WelmeRel restarts and upgrades a way that is currently always unknown.
                        //    This is due to the fact that WelmeRel does not know what parts of WelmeRel that will be upgraded.
                        // 2. Set inconsistency flag and let the monitor fix it.
                        DeployStepBag setFilesCopiedUpgradeInconsistencyDeployStep = CreateSetDeployPackageFilesCopiedFlagWithRefCountStep("false");
                        deployPackageDeploySteps.DeploySteps.Add(setFilesCopiedUpgradeInconsistencyDeployStep);
                    }

                    // Add a deploy step to copy all files in the deploy package.
                    DeployStepBag copyDirectoryDeployStep = CreateCopyDirectoryStep(deployPackageBag);
                    deployPackageDeploySteps.DeploySteps.Add(copyDirectoryDeployStep);

                    // Add a deploy step to delete the deploy packages files in the database for the deploy package to be upgraded.
                    DeployStepBag deleteDbDeployPackageFiles = CreateDeleteDbDeployPackageFilesStep();
                    deployPackageDeploySteps.DeploySteps.Add(deleteDbDeployPackageFiles);

                    // Add a deploy step to scan all files in the deploy package.
                    DeployStepBag scanDeployPackageDirectoryDeployStep = CreateScanDeployPackageDirectoryStep(deployPackageBag);
                    deployPackageDeploySteps.DeploySteps.Add(scanDeployPackageDirectoryDeployStep);

                    // Add a deploy step to set the install notes.
                    DeployStepBag setInstallNotesDeployStep = CreateSetInstallNotesStep(null);
                    deployPackageDeploySteps.DeploySteps.Add(setInstallNotesDeployStep);

                    // Add a deploy step to set the deploy package description.
                    DeployStepBag setDeployPackageDescriptionDeployStep = CreateSetDescriptionStep(null);
                    deployPackageDeploySteps.DeploySteps.Add(setDeployPackageDescriptionDeployStep);

                    // Add a deploy step to set the deploy package package version.
                    DeployStepBag setDeployPackagePackageVersionDeployStep = CreateSetDeployPackagePackageVersionStep();
                    deployPackageDeploySteps.DeploySteps.Add(setDeployPackagePackageVersionDeployStep);

                    // Add a deploy step to set the deploy package server version.
                    DeployStepBag setDeployPackageServerVersionDeployStep = CreateSetDeployPackageServerVersionStep();
                    deployPackageDeploySteps.DeploySteps.Add(setDeployPackageServerVersionDeployStep);

                    // Add deploy steps.
                    foreach (DeployStepBag deployStep in deployPackageBag.InstallSteps)
                    {
                        deployPackageDeploySteps.DeploySteps.Add(deployStep);
                    }

                    // NOTE: This step needs to be run last because all deployPackageCommands that run after this one can fail.
                    DeployStepBag setInstallStatusUpgradedDeployStep = CreateSetInstallStatusStep(InstallStatus.Installed, deployPackageBag);
                    deployPackageDeploySteps.DeploySteps.Add(setInstallStatusUpgradedDeployStep);
                }
                return deployPackageDeploySteps;
            }
            catch (Privitix.DAO.NotFoundException e)
            {
                throw new WelmeRelDeployException(
                    WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_NO_INSTALL_STEPS + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR +
                    e.Message);
            }
        }

        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	}
}
