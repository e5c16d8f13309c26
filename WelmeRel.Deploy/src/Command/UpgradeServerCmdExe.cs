#region Using Directives

using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Deploy.Operation;
using NLog;

#endregion

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// Upgrades a server as a series of deploy steps. After all deploy packages
	/// have been downloaded, individual deploy packages are allowed to fail
	/// to continue with next one.
	/// </summary>
	[Loadable(Installable=true,
		Description="Upgrades a server as a series of deploy steps. "+
		"After all deploy packages have been downloaded, individual deploy packages are allowed to fail "+
		"to continue with next one."
	)]
	public class UpgradeServerCmdExe : ExecuteDeployOperationsCmdBase
	{
		#region Private Members
		
		private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
		
		//Handle to the current download and unzip step.
		private DeployStepBuilder m_currentDownloadUnzipStepBuilder = null;

		//Keep the server upgrade deploy package ID for later reference
		private int m_iServerUpgradeDeployPackageID = 0;

		//A list of download and unzip steps.
		private List<DeployStepBag> m_lstDownloadDeploySteps = new List<DeployStepBag>();

		//Remeber which deploy packages that shall be uninstalled
		private List<int> m_lstUninstallDeployPackages = new List<int>();

		//Remeber which deploy packages that shall be upgraded
		private List<int> m_lstUpgradeDeployPackages = new List<int>();
		
		//Map showing the positions of each deploy package in the device step list
		private Dictionary<int, int> m_dictDeployPackageIDToStepMap = new Dictionary<int, int>();
		
		//Map showing deploy packages that each step in the device step list belongs to
		private Dictionary<int, int> m_dictStepToDeployPackageIDMap = new Dictionary<int, int>();
		
		//Next step index in the device step list to be evaluated
		private int m_iNextDeployOperationStepIndex = 0;

		//The current handled device state message
		private string m_strCurrentInstallerDeviceState = null;
		
		//The current installer device step index. This is to keep track of what
		//step that caused an error.
		private int m_iCurrentInstallerDeviceStepIndex = 0;

		//The current deploy package ID on the installer device. It sometimes diverges from the 
		//the current command deploy package ID because a failing deploy package on the device
		//might belong to a previous step on the command list.
		private int m_iCurrentInstallerDeviceDeployPackageID = 0;

		//The current deploy package ID on the server. Usually this ID equals the
		//current installer deploy package ID
		private int m_iCurrentCommandDeployPackageID = 0;

		#endregion

		/// <summary>
		/// Helper method for processing NMEA sentences that are queried from
		/// the installer USB device.
		/// </summary>
		/// <param name="sentence">
		/// The parsed sentence queried from the the installer USB device.
		/// </param>
		protected override void DoProcessSentence(Sentence sentence)
		{
			m_nlog.Trace("Enter Sentence = {0}", sentence);

			// FRVAL
			if(FRVAL.IsFRVAL(sentence))
			{
				try
				{
					FRVAL proprietaryValue=new FRVAL(sentence as Sentence);
					if(proprietaryValue.IsName("StartDownloadStep"))
					{
						// A new builder replaces any earlier one, so every download parameter
						// sentence must come between StartDownloadStep and EndDownloadStep; a
						// parameter before any start throws a NullReferenceException that the
						// catch below only logs.
						m_currentDownloadUnzipStepBuilder=new DeployStepBuilder();
						DownloadUnzipOperation duop = new DownloadUnzipOperation();
						m_currentDownloadUnzipStepBuilder.Name = duop.Name;
						m_currentDownloadUnzipStepBuilder.Description = duop.Description;
					}
					else if(proprietaryValue.IsName("DownloadUrl"))
					{
						m_currentDownloadUnzipStepBuilder.Parameters.Add(
							new DeployOperationParameter("DownloadUrl", (string)proprietaryValue.Value));
					}
					else if(proprietaryValue.IsName("DestinationRootPath"))
					{
						m_currentDownloadUnzipStepBuilder.Parameters.Add(
							new DeployOperationParameter("DestinationRootPath", (string)proprietaryValue.Value));
					}
					else if(proprietaryValue.IsName("DeployPackageName"))
					{
						m_currentDownloadUnzipStepBuilder.Parameters.Add(
							new DeployOperationParameter("DeployPackageName", (string)proprietaryValue.Value));
					}
					else if(proprietaryValue.IsName("DeployPackageNamespace"))
					{
						m_currentDownloadUnzipStepBuilder.Parameters.Add(
							new DeployOperationParameter("DeployPackageNamespace", (string)proprietaryValue.Value));
					}
					else if (proprietaryValue.IsName("DeployPackagePackageVersion"))
					{
						m_currentDownloadUnzipStepBuilder.Parameters.Add(
							new DeployOperationParameter("DeployPackagePackageVersion", (string)proprietaryValue.Value));
					}
					else if (proprietaryValue.IsName("DeployPackageServerVersion"))
					{
						m_currentDownloadUnzipStepBuilder.Parameters.Add(
							new DeployOperationParameter("DeployPackageServerVersion", (string)proprietaryValue.Value));
					}
					else if(proprietaryValue.IsName("WebRequestResponseTimeout"))
					{
						m_currentDownloadUnzipStepBuilder.Parameters.Add(
							new DeployOperationParameter("WebRequestResponseTimeout", (string)proprietaryValue.Value));
					}
					else if(proprietaryValue.IsName("TempDownloadPath"))
					{
						m_currentDownloadUnzipStepBuilder.Parameters.Add(
							new DeployOperationParameter("TempDownloadPath", (string)proprietaryValue.Value));
					}
					else if(proprietaryValue.IsName("EndDownloadStep"))
					{
						// The bag is taken at EndDownloadStep only; a start without a matching end
						// leaves its step out of the download list.
						m_lstDownloadDeploySteps.Add(m_currentDownloadUnzipStepBuilder.ToBag());
					}
					else if (proprietaryValue.IsName("UninstallDeployPackage"))
					{
						// The value must be a decimal integer string; a malformed value throws, is
						// logged below and the ID is skipped. Duplicates are kept.
						m_lstUninstallDeployPackages.Add(int.Parse((string)proprietaryValue.Value));
					}
					else if (proprietaryValue.IsName("UpgradeDeployPackage"))
					{
						m_lstUpgradeDeployPackages.Add(int.Parse((string)proprietaryValue.Value));
					}
				}
				catch (Exception e)
				{
					// Any parse failure is logged and swallowed, so one bad sentence never stops
					// the processing of later sentences.
					m_nlog.Error("Could not parse FRVAL from sentence. Error message: {0}", e.Message == null ? "" : e.Message);
				}
			}
			m_nlog.Trace("Exit");
		}

		/// <summary>
		/// Commits the command. Should be called by CommandManager only.
		/// </summary>
		public override void Commit()
		{
			base.Commit();
		}
		
		/// <summary>
		/// Provides the command with data from the device.
		/// </summary>
		/// <param name="oDeviceData">The data from the device.</param>
		/// <param name="strCustomState">The command state of the pending command, on which this device data is to be applied.</param>
		/// <returns>True if the command should remain the pending command, false otherwise.</returns>
		/// <exception cref="WelmeRelDeployException">Encapsulates all exceptions that has risen during
		/// the upgrade server commit</exception> 
		public override bool PendingCommit(object oDeviceData,
			                               string strCustomState)
		{		
			bool doExecute = false;
			
			Sentence sentence = oDeviceData as Sentence;
			// Only a six-field FRROW is accepted; anything else, including a null or non-sentence
			// object, falls to the unknown-data error below.
			if(FRROW.IsFRROW(sentence) && sentence.FieldCount == 6)
			{
				//The FRROW is delivered when :
				// - one of the device steps has been successfully completed
				// - one of the device steps has failed
				// - when the last device step has been successfully completed
				//Seen from the application plugin, the device steps are flattened and
				//includes all individual steps of all deploy packages that should be
				//downloaded,uninstalled and upgraded on the server.

				//Retrieve the installer device state
				m_iCurrentInstallerDeviceStepIndex = int.Parse(sentence.GetField(3));
				// Field 2 carries the package ID and field 3 the step index; int.Parse throws on a
				// malformed field, and that exception is not caught here.
				m_iCurrentInstallerDeviceDeployPackageID = int.Parse(sentence.GetField(2));

				//Get the device state
				m_strCurrentInstallerDeviceState = sentence.GetField(4);

				//At this point, the deploy package ID on the device should be the same as on the application
				m_iCurrentCommandDeployPackageID = m_iCurrentInstallerDeviceDeployPackageID;

				// Only InstallerDeviceException is handled; any other exception from the base call
				// propagates unchanged.
				try
				{
					//The NMEA sentence has now been properly interpreted and assigned
					//to an appropriate corresponding deploy package on the device.
					doExecute = base.PendingCommit(oDeviceData, 
					                               strCustomState);
				}
				catch (InstallerDeviceException ex)
				{
					//An error occured that caused the current device step to fail.
					
					//The combined lists of deploy packages to be uninstalled and upgraded during
					//the server upgrade.
					List<int> allServerUpgradeDeployPackages=new List<int>(m_lstUninstallDeployPackages);
					// Uninstalls come before upgrades, so the index found below orders packages in
					// that sequence, e.g. uninstall [4,7] plus upgrade [9] gives [4,7,9] and
					// package 7 has index 1.
					allServerUpgradeDeployPackages.AddRange(m_lstUpgradeDeployPackages);
					
					//The index position of the failing deploy package on the device (which not necessarily should be the one in charge).
					int iCurrentServerUpgradeDeployPackageIndex = allServerUpgradeDeployPackages.IndexOf(m_iCurrentInstallerDeviceDeployPackageID);

					//A failure of the server upgrade deploy package itself stops the upgrade.
					if(m_iServerUpgradeDeployPackageID != 0 && 
					   m_iServerUpgradeDeployPackageID == m_iCurrentInstallerDeviceDeployPackageID)
					{
						// Error precedence: the server upgrade package itself, then IDs of zero or
						// below, then unmapped steps, then IDs outside both lists; each of these
						// stops the upgrade.
						string log_message = string.Format("Installer device returned an error on one of the steps of the upgrade server deploy package. "+
						                                   "The deploy process can not continue. "+
						                                   "Error message: {0}",
														   ex.Message);
						string exception_message = string.Format("Error on upgrade server deploy package step. Error message: {0}", 
						                                         ex.Message);
						m_nlog.Error(log_message);
							                                      
						throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_UPGRADE_SERVER_DEPLOY_PACKAGE_STEP +
						                                     WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR+
						                                     exception_message);
					}
					else if(m_iCurrentInstallerDeviceDeployPackageID <= 0)
					{
						//It means we failed at a deploy step that is not part of a deploy package.
						//This currently signifies a critical step so we have to stop.
						string log_message = string.Format("Error on a critical step of the server upgrade. "+
						                                  "Error message: {0}",
						                                   ex.Message);
						m_nlog.Error(log_message);
							                                      
						throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_CRITICAL_STEP +
							                             WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR+
							                             log_message);
					}
					else if(!m_dictStepToDeployPackageIDMap.ContainsKey(m_iCurrentInstallerDeviceStepIndex))
					{
						//Well, this scenario should really not occur, since we can't proceed
						//without any idea about which deploy package that is to blame.
						string log_message = string.Format("Installer device returned an error on step {0} "+
						                                   "which could not be mapped to a deploy package ID. "+
						                                   "The deploy process can not continue.",
						                                   m_iCurrentInstallerDeviceStepIndex);
						m_nlog.Error(log_message);                                   
						throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_INSTALLER_DEVICE_STEP_NOT_MAPPED +
						                                 WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR+
						                                     log_message);
					}
					else if(allServerUpgradeDeployPackages.IndexOf(m_iCurrentInstallerDeviceDeployPackageID) < 0)
					{
						//Well, this scenario should really not occur, since the device
						//DeployPackageID is suppose to exist somewhere among the uninstall- and upgrade-lists.
						string error_message = string.Format("Could not find deploy package ID {0} among server upgrade deploy packages", 
							                                 m_iCurrentInstallerDeviceDeployPackageID);
						m_nlog.Error("Could not find deploy package ID {0} among server upgrade deploy packages", 
						             m_iCurrentInstallerDeviceDeployPackageID);
						throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOY_PACKAGE_ID_NOT_AMONG_SERVER_UPGRADE_DEPLOY_PACKAGES +
						                                 WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR+
						                                     error_message);	
					}
					else if(iCurrentServerUpgradeDeployPackageIndex < allServerUpgradeDeployPackages.Count)
					{
						//Now we have passed all potential runtime errors. 
						//Set this package as the current server package (offline) that we are about to manage.
						m_iCurrentCommandDeployPackageID = allServerUpgradeDeployPackages[iCurrentServerUpgradeDeployPackageIndex];

						// Checked before the upgrade list, so an ID present in both lists is
						// recorded only as a failed uninstall.
						if (m_lstUninstallDeployPackages.Contains(m_iCurrentInstallerDeviceDeployPackageID))
						{
							//There was an error when trying to uninstall an offline deploy package.
							//Log it and remember the failed uninstall.
							m_nlog.Info("Failed uninstalling deploy package {0} " +
										"as part of the server upgrade",
										m_iCurrentInstallerDeviceDeployPackageID);

							DeployCmdQueueCustomStateFailedUninstallParser parser = new DeployCmdQueueCustomStateFailedUninstallParser(strCustomState);
							parser.AddDeployPackageID(m_iCurrentInstallerDeviceDeployPackageID);
							strCustomState = parser.ToString();
						}
						else if (m_lstUpgradeDeployPackages.Contains(m_iCurrentInstallerDeviceDeployPackageID))
						{
							//There was an error when trying to upgrade an offline deploy package.
							//Remember the failed upgrade.
							DeployCmdQueueCustomStateFailedUpgradeParser parser = new DeployCmdQueueCustomStateFailedUpgradeParser(strCustomState);
							parser.AddDeployPackageID(m_iCurrentInstallerDeviceDeployPackageID);
							strCustomState = parser.ToString();
						}

						//Update the deploy package name
						DeployCmdQueueCustomStateDeployPackageParser dparser = new DeployCmdQueueCustomStateDeployPackageParser(strCustomState);
						dparser.SetDeployPackageID(m_iCurrentCommandDeployPackageID);

						DeployPackageManager dpm = new DeployPackageManager();
						DeployPackageBag deployPackageToProcess = dpm.GetDeployPackage(m_iCurrentCommandDeployPackageID, false);
						// A package that is not found leaves the name unset rather than failing
						// the step.
						if (deployPackageToProcess != null)
						{
							dparser.SetDeployPackageName(deployPackageToProcess.Name);
						}
						strCustomState = dparser.ToString();

						//Reset the next device operation step and state
						m_strCurrentInstallerDeviceState = "Finished";
						// For the last package the next step index is left as is, so the base call
						// handles the error as it normally would.
						if (iCurrentServerUpgradeDeployPackageIndex == (allServerUpgradeDeployPackages.Count - 1))
						{
							//This was the last deploy package; process the error handling as usual.
						}
						else
						{
							//Identify the next step index to handle for the new configuration.
							m_iNextDeployOperationStepIndex = m_dictDeployPackageIDToStepMap[m_iCurrentCommandDeployPackageID];
						}


						//Set the next deploy operation step index and handle the device data
						doExecute = base.PendingCommit(oDeviceData, 
							                           strCustomState);
					}
				}	
			}
			else
			{
				string error_message = string.Format("Unknown data from device. Sentence:{0}",
				                                         sentence);
				m_nlog.Error(error_message);
				throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_UNKNOWN_DATA_FROM_DEVICE +
				                                     WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR+
				                                     error_message);
			}
			
			return doExecute;
		}

		/// <summary>
		/// Gets whether this command requires ack.
		/// </summary>
		/// <value>True if this command requires ack, false otherwise.</value>
		public override bool RequiresAck
		{
			get
			{
				// Always true, so each device reply must be acknowledged before the command
				// proceeds.
				return true;
			}
		}

		/// <summary>
		/// Gets the name of the command.
		/// </summary>
		/// <value>The name of the command.</value>
		public override string Name
		{
			get
			{
				return "_UpgradeServer";
			}
		}

		/// <summary>
		/// Gets the namespace of the command.
		/// </summary>
		/// <value>The namespace of the command.</value>
		public override string Namespace
		{
			get
			{
				return "WelmeRel";
			}
		}

		/// <summary>
		/// Gets how the message queue is to be handle while the this command is executed.
		/// </summary>
		/// <value>How the message queue is to be handle while the this command is executed.</value>
		public override Privitix.Message.QueueExecuteMode QueueExecuteMode
		{
			get
			{
				// Other queued messages are held while the upgrade runs so device sentences are
				// not interleaved.
				return Privitix.Message.QueueExecuteMode.ForceSync;
			}
		}

		/// <summary>
		/// Set the next command step index.
		/// </summary>
		/// <param name="iNextStepIndex">The next command step index</param>
		protected override void SetNextCommandStepIndex(int iNextStepIndex)
		{
			//Validate
			if(!m_dictStepToDeployPackageIDMap.ContainsKey(iNextStepIndex))
			{
				// Every step index must map to a package ID; an unmapped index stops the deploy
				// rather than guessing the owner.
				string log_message = string.Format("Next step index {0} could not be mapped to a deploy package ID. "+
				                                         "The deploy process can not continue.",
				                                         iNextStepIndex);
				m_nlog.Error(log_message);                                         
				throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_CMD_STEP_NOT_MAPPED +
				                                 WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR+
				                                     log_message);                                         
			}

			m_iNextDeployOperationStepIndex = iNextStepIndex;
			// Both IDs are set from the same map entry, so after this call the command and device
			// package IDs always agree.
			m_iCurrentCommandDeployPackageID = m_dictStepToDeployPackageIDMap[iNextStepIndex];
			m_iCurrentInstallerDeviceDeployPackageID = m_dictStepToDeployPackageIDMap[iNextStepIndex];
		}

		/// <summary>
		/// Gets the next command deploy step index.
		/// </summary>
		/// <returns>The next command deploy step index</returns>
		protected override int GetNextCommandStepIndex()
		{
			return m_iNextDeployOperationStepIndex;	
		}

		/// <summary>
		/// Gets the current installer device deploy state.
		/// </summary>
		/// <returns>The current installer device deploy state</returns>
		protected override string GetCurrentInstallerDeviceState()
		{
			return m_strCurrentInstallerDeviceState;
		}

		/// <summary>
		/// Gets the current installer device step index.
		/// </summary>
		/// <returns>The current installer device step index.</returns>
		protected override int GetCurrentInstallerDeviceStepIndex()
		{
			return m_iCurrentInstallerDeviceStepIndex;
		}

		/// <summary>
		/// Gets the current installer device deploy package ID.
		/// </summary>
		/// <returns>The current installer device deploy package ID</returns>
		protected override int GetCurrentInstallerDeviceDeployPackageID()
		{
			return m_iCurrentInstallerDeviceDeployPackageID;	
		}

		/// <summary>
		/// Gets the command current deploy package ID.
		/// </summary>
		/// <returns>The current command deploy package ID</returns>
		protected override int GetCurrentCommandDeployPackageID()
		{
			return m_iCurrentCommandDeployPackageID;
		}

		/// <summary>
		/// Retrieves the value of a specified deploy step parameter.
		/// </summary>
		/// <param name="deployStep">The deploy step.</param>
		/// <param name="strKey">Specifies a parameter to retrieve the value from.</param>
		/// <returns>The retrieved value of the parameter.</returns>
		private string GetDeployStepParameterValue(DeployStepBag deployStep,
			                                       string strKey)
		{
			string strRetVal = null;

			//Try to find the matchin parameter
			DeployOperationParameter param = deployStep.Parameters.Find(parameter => parameter.Key.Equals(strKey));
			if (param != null)
			{
				strRetVal = param.Value;
			}

			return strRetVal;
		}

		/// <summary>
		/// Not supported by this command.
		/// </summary>
		/// <returns>Never returns.</returns>
		protected override List<DeployPackageDeploySteps> CreateDeployPackagesDeploySteps()
		{
			// Callers must not rely on this override; it always throws.
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
