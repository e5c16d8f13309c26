using System.Collections.Generic;

using Privitix.Nmea;
using Privitix.Message;
using Privitix.DAO;
using Privitix.Reflection;

using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// This command uninstalls a deploy package.
	/// </summary>
	[Loadable(Installable = true, Description = "Uninstalls a deploy package as a series of deploy steps.")]
	public class UninstallDeployPackageCmdExe : ExecuteDeployOperationsCmdBase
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
			get { return "_UninstallDeployPackage"; }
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

				// Get the deploy package ID for this command instance.
				int iDeployPackageID = GetCurrentCommandDeployPackageID();

				// Create a DeployPackageDeploySteps and add it to DeploySteps. Later more DeployStepBag can be added.
				var deployPackageDeploySteps = new DeployPackageDeploySteps();
				deployPackageDeploySteps.DeployPackageID = iDeployPackageID;
			
				// Get the deploy package.
				var deployPackageManager = new DeployPackageManager();
				var deployPackageBag = deployPackageManager.GetDeployPackage(iDeployPackageID, true /* include install/uninstall steps*/);

				// Check that there are any uninstall steps.
				if(deployPackageBag.UninstallSteps.Count > 0)
				{
					// Add a step to check that uninstall dependencies are validated.
					DeployStepBag validateInstallDependenciesDeployStep = CreateValidateUninstallDependenciesStep();

					// Add installation state step.
					DeployStepBag setInstallStatusUninstallingDeployStep = CreateSetInstallStatusStep(InstallStatus.Uninstalling, deployPackageBag);
					DeployStepBag setInstallStatusUninstalledDeployStep = CreateSetInstallStatusStep(InstallStatus.Uninstalled, deployPackageBag);

					// Add a step to check that the device installation can be continued. (The CreateSetInstallStatusStep can not fail.)
					DeployStepBag checkDeploymentInstallDeployStep = CreateValidateDeploymentStateStep();
					// Order: state check, dependency check, Uninstalling status, the package's
					// uninstall steps, and Uninstalled last.
					deployPackageDeploySteps.DeploySteps.Add(checkDeploymentInstallDeployStep);

					deployPackageDeploySteps.DeploySteps.Add(validateInstallDependenciesDeployStep);
					deployPackageDeploySteps.DeploySteps.Add(setInstallStatusUninstallingDeployStep);

					// Add uninstall steps.
					foreach (DeployStepBag deployStep in deployPackageBag.UninstallSteps)
					{
						deployPackageDeploySteps.DeploySteps.Add(deployStep);
					}

					// NOTE: This step needs to be run last because all deployPackageCommands that run after this one can fail.
					deployPackageDeploySteps.DeploySteps.Add(setInstallStatusUninstalledDeployStep);
				}

				deployPackagesDeploySteps.Add(deployPackageDeploySteps);

				return deployPackagesDeploySteps;
			}
			catch(Privitix.DAO.NotFoundException e)
			{
				throw new WelmeRelDeployException(
					WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_NOT_FOUND + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR +
					e.Message);
			}
		}
	}
}
