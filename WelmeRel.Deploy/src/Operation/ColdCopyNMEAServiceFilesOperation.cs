using Privitix.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using Privitix.ObjectEvent;
using Privitix.Reflection;
using WelmeRel.Online;
using Privitix.Configuration;
using WelmeRel.Online.Command;
using Privitix.Restarter.Client;

namespace WelmeRel.Deploy.Operation
{
	/// <summary>
	/// Prepares a list of package files for the NMEA service to copy on its next start, then
	/// restarts it. The result arrives later through OnEvent, so the operation is not finished when
	/// Execute returns.
	/// </summary>
	[Loadable(Installable = true)]
	public class ColdCopyNMEAServiceFilesOperation : DeployOperation,ISubscriber
	{
		/// <summary>
		/// Shared by every instance, because it is static. Setting it makes OnEvent act on any
		/// "Started" event, whatever the current queue step is.
		/// </summary>
		private static bool s_bAlwaysHandleObjectEvent = false;

		private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		
		public override string Name
		{
			get
			{
				return "ColdCopyNMEAServiceFiles";
			}
		}

		public override void Execute(List<DeployOperationParameter> lstParameters)
		{
			m_nlog.Info("Execute ColdCopyNMEAServiceFiles");
			
			// Only these two are checked here. DeployPackageID is not checked, so if it is
			// missing, Int32.Parse below throws on null.
			ValidateParameterNotMissing(lstParameters, "SysMonitorServerName", "RestarterListenerPort");

			// Get all the input parameters			
			string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
			string strStepIndex = GetValue(lstParameters, "StepIndex");
			string strSysMonitorServerName = GetValue(lstParameters, "SysMonitorServerName");
			string strRestarterListenerPort = GetValue(lstParameters, "RestarterListenerPort");
			string strNMEAServiceIP = GetValue(lstParameters, "NMEAServiceIP"); // Optional
			
			// Start execution of the operation.
			int iRestarterListenerPort;

			// Throws on a missing or non-numeric package ID before any file is examined or any
			// database row is changed.
			int deployPackageID = Int32.Parse(strDeployPackageID);
			
			DeployPackageBag deployPackageBag = null;

			List<int> alreadyCopiedFiles = new List<int>();
			List<int> destinationExistedInitially = new List<int>();
			DeployPackageManager deployPackageManager = new DeployPackageManager();
			deployPackageBag = deployPackageManager.GetDeployPackage(deployPackageID, false);

			// If the package is not found, nothing is written and the service is never restarted.
			// In that case OnEvent is not triggered by this operation, so the queue item waits for
			// its fail timer.
			if (deployPackageBag != null)
			{
				List<FileDTO> filesToCopy = new List<FileDTO>();
				foreach (DeployPackageFileBag deployPackageFile in deployPackageBag.DeployPackageFiles)
				{
					// Files already marked as copied are skipped. That keeps a second run from
					// raising their ref count again.
					if (!deployPackageFile.Copied)
					{
						try
						{
							string sourceFilePath = deployPackageFile.SourceFilePath;
							if (sourceFilePath == null)
							{
								throw new DeployOperationException("Source file path was null");
							}
							// Relative source paths are resolved against the installation root.
							// Rooted paths are used as they are.
							sourceFilePath = (Path.IsPathRooted(sourceFilePath)) ? sourceFilePath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, sourceFilePath);
							FileInfo zipFileInfo = new FileInfo(sourceFilePath);
							
							if (!zipFileInfo.Exists)
							{
								string strError = string.Format("Source file {0} does not exist.", sourceFilePath);
								m_nlog.Error(strError);
								throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SOURCE_FILE_DOES_NOT_EXIST + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
							}

							string destinationDirectoryPath = deployPackageFile.DestinationRootDirectoryPath;
							
							if (destinationDirectoryPath == null)
							{
								throw new DeployOperationException("The file destination root directory path was null. This could possibly be the result of a manual database update because of change of installation directory. Please check database integrity.");
							}

							destinationDirectoryPath = (Path.IsPathRooted(destinationDirectoryPath)) ? destinationDirectoryPath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, deployPackageFile.DestinationRootDirectoryPath);

							// This is a case-insensitive prefix test. Files whose destination lies
							// outside the NMEA service folder are skipped without error and
							// without any database change. Because it is a plain prefix test, a
							// sibling folder whose name starts with the same text also matches.
							if (destinationDirectoryPath.ToLower().StartsWith(Path.GetFullPath(ServerConfiguration.NMEAServiceAbsolutePath).ToLower()))
							{
								string destinationFileFullName = Path.Combine(destinationDirectoryPath, deployPackageFile.DestinationRootRelativeFilePath);

								bool destinationIsDLL = false;
								bool sourceFileIsNewer = false;
								bool existingDestinationFile = false;

								FileInfo destInfo = new FileInfo(destinationFileFullName);
								if (destInfo.Exists)
								{
									existingDestinationFile = true;
									// The DLL test is made on the source file name, not on the
									// destination name.
									if (zipFileInfo.FullName.ToLower().EndsWith(".dll"))
									{
										destinationIsDLL = true;
										FileVersionInfo sourceFileInfo = FileVersionInfo.GetVersionInfo(zipFileInfo.FullName);
										FileVersionInfo destFileInfo = FileVersionInfo.GetVersionInfo(destInfo.FullName);

										// If either DLL has no version resource, it cannot be
										// compared, so it is treated as newer and copied.
										if ((sourceFileInfo.FileVersion != null) && (destFileInfo.FileVersion != null))
										{
											// Compare file versions
											Version sourceVersion = new Version(sourceFileInfo.FileVersion);
											// new Version throws on a version string it cannot
											// parse, such as a string with text in it. The catch
											// below then aborts the whole Execute.
											Version destVersion = new Version(destFileInfo.FileVersion);
											if (sourceVersion > destVersion)
											{
												// Source is newer than destination
												sourceFileIsNewer = true;
											}
										}
										else // if (sourceFileInfo.FileVersion == null),if (destFileInfo.FileVersion == null) just copy also
										{
											sourceFileIsNewer = true;
										}
									}
								}

								// Only one case ends in the else branch: an existing destination
								// DLL that is not older. Every non-DLL file is overwritten
								// whenever it exists.
								if ((!existingDestinationFile || destinationIsDLL == false) || (destinationIsDLL && existingDestinationFile && sourceFileIsNewer))
								{
									// Either the destination does not exist,
									// or the file copying of files that are not dll's (we can not determine version on other files so copy always if not exist)
									// or the source file is newer than destination file, then add to copy list
									filesToCopy.Add(new FileDTO(deployPackageFile.ID, sourceFilePath, Path.Combine(destinationDirectoryPath, deployPackageFile.DestinationRootRelativeFilePath)));
								}
								else
								{
									if (destinationIsDLL && existingDestinationFile && !sourceFileIsNewer)
									{
										m_nlog.Info("Source file version was not greater than the existing destination file version. Will not overwrite, only mark copied and increase ref count.");

										// Do not copy the file, it already exists at the destination and has a greater version. So we only mark it as copied.
										alreadyCopiedFiles.Add(deployPackageFile.ID);
										
										// If the original RefCount was 0 (the file did not exist at destination at all) then mark DestinationExistedInitially so we remember this fact if cold-deleting.
										if (deployPackageFile.DestinationRefCount == 0)
										{
											// A ref count of 0 together with an existing file
											// means the file came from outside any package. It is
											// flagged so that ColdDeleteFiles will never remove
											// it.
											destinationExistedInitially.Add(deployPackageFile.ID);
										}
									}
								}
							}
						}
						catch(Exception x)
						{
							m_nlog.ErrorException(x.GetType().ToString(),x);
							string strMsg = string.Format("Could not copy deploy package file ID {0} of deploy package {1}. Message {2}", deployPackageFile.ID, deployPackageBag.Name, x.Message);
							m_nlog.Error(strMsg);
							// This rethrow resets the stack trace. One bad file stops the whole
							// package, before any XML is written or any count is changed.
							throw x;
						}
						
					}
				}

				m_nlog.Info("Number of files to copy for deploy package {0}: {1}",deployPackageBag.Name,filesToCopy.Count);

				string strDeployFolderPath = ServerConfiguration.DeployAbsolutePath;
				// The NMEA service picks this file up on startup. OnEvent later reads
				// copyfiles_result.xml from the same folder.
				string strFileListXmlPath = strDeployFolderPath + "\\copyfiles.xml";

				FileDTOXmlWriter fileDTOXmlWriter = null;

				try
				{
					fileDTOXmlWriter = new FileDTOXmlWriter(strFileListXmlPath);
					// The XML is written even when the list is empty. The restart and the
					// "Started" handling still happen, so the step can report finished.
					fileDTOXmlWriter.WriteFileCopyXML(filesToCopy);
				}
				catch (Exception x)
				{
					m_nlog.ErrorException(x.GetType().ToString(), x);
					string strError = string.Format("Error writing to XML file {0}. Message:{1}", strFileListXmlPath, x.Message);
					m_nlog.Error(strError);
					throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_WRITE_COPYFILESXML + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + x.Message);
				}

				// Files that were skipped are counted now. Files that were queued are counted only
				// after the service confirms the copy in OnEvent, so a failed copy never raises a
				// ref count.
				deployPackageManager.SetDeployPackageFilesCopiedIncreaseRefCount(alreadyCopiedFiles);
				deployPackageManager.SetDeployPackageFileDestinationExistedInitally(destinationExistedInitially);

				// Files should be copied when the NMEA service starts up. Restart it now.
				m_nlog.Info("Finished {0} Execute. Restarting service.",Name);
				string strServiceName = "Privitix NMEA Service";
				try
				{
					iRestarterListenerPort = Int32.Parse(strRestarterListenerPort);
					// The command is RESTART with a 120000 ms client timeout. Any failure to reach
					// SysMonitor or to parse the port becomes a DeployOperationException.
					RestarterCommand restartCommand = new RestarterCommand(RestarterAction.RESTART, RestarterTarget.SERVICE, strServiceName, null);
					RestarterClient restarterClient = null;
					if (strNMEAServiceIP != null)
					{
						// Subscribe to port "Started" on the NMEA Service at the IP-Address
						restarterClient = new RestarterClient(120000, strNMEAServiceIP);
					}
					else
					{
						// Subscribe to port "Started" on the localhost
						restarterClient = new RestarterClient(120000);
					}
					// The reply status is only logged. A non-success status does not throw.
					RestarterResponse response = restarterClient.SendCommand(restartCommand, strSysMonitorServerName, iRestarterListenerPort);
					string status = Enum.GetName(typeof(RestarterStatus), response.Status);
					m_nlog.Info("A restarter command was sent to Privitix.SysMonitor.Service (server:" + strSysMonitorServerName + " port:" + strRestarterListenerPort + ") to restart the service " + strServiceName + ". Response status was " + status);
				}
				catch (Exception x)
				{
					m_nlog.ErrorException(x.GetType().ToString(), x);
					string strError = string.Format("Error sending restarter command to Privitix.SysMonitor.Service at server {0} port {1} to restart service {2}. Message:{3}", strSysMonitorServerName, strRestarterListenerPort, strServiceName, x.Message);
					m_nlog.Error(strError);
					throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_RESTARTSERVICE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + x.Message);
				}
			}
		}

		public override void Install(Privitix.Reflection.LoadableType loadableType)
		{
			// Register event handler (subscription) to know when the NMEA service is restarting.
			ObjectEventManager objectEventManager = new ObjectEventManager();
			// Subscribes to the NMEA service singleton's "Started" event, which is how the copy
			// results get back here.
			objectEventManager.Subscribe(NmeaServiceApplication.GetNmeaServiceApplicationSingleton(), this, "Started");
		}

		public override bool FinishedWhenExecuted
		{
			get
			{
				// This operation does not finish directly after it is executed.
				return false;
			}
		}

		public override bool StopsNMEAService
		{
			get
			{
				// We need the NMEA service back on.
				return true;
			}
		}

		/// <summary>
		/// Name.GetHashCode() is not guaranteed to be stable across .NET runtimes or processes. It
		/// is stable only within the running one.
		/// </summary>
		public int ID
		{
			get
			{
				// Use the hash code of the Name property of this operation as ID.
				// That way the ID will always be the same because the Name will never change.
				return Name.GetHashCode();
			}
		}

		/// <summary>
		/// Every subscriber receives every "Started" event. The step check stops this handler from
		/// processing results meant for a different operation.
		/// </summary>
		public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
		{
			// Handle "Started" event from NMEA service.
			if (sender is GateApplication && strOperation.Equals("Started"))
			{
				// Get the deploy package installer cmd queue item
				CmdQueueItemBag latestCmdQueueItem = DeployOperationExecuter.GetLatestDeployPackageInstallerCmdQueueItem();

				// Check that we are executing our operation first.
				if (AlwaysHandleObjectEvent || (latestCmdQueueItem != null && latestCmdQueueItem.StepDesc != null && latestCmdQueueItem.StepDesc.Equals("Executing " + Name)))
				{	
					// Stays true when there is no result file at all. In that case the step is
					// reported finished with no count changes.
					bool sendCmdQueueFinished = true; // We will set it to false if we can not copy files. The count-down-fail-time will then send an error after some time.

					FileInfo deployCopyFilesResultFileInfo = null;
					FileDTOXmlReader dtoXmlReader = null;
					
					try
					{
						string strDeployFolderPath = ServerConfiguration.DeployAbsolutePath;
						string strDeployCopyFilesResultFilePath = strDeployFolderPath + "\\copyfiles_result.xml";

						deployCopyFilesResultFileInfo = new FileInfo(strDeployCopyFilesResultFilePath);

						if (deployCopyFilesResultFileInfo.Exists)
						{
							// Copy file result exists. Start processing it.
							List<FileDTO> failedToCopyFileDTOList = new List<FileDTO>();
							List<FileDTO> successFulCopyFileDTOList = new List<FileDTO>();
							List<FileDTO> destinationExistedBeforeFileDTOList = new List<FileDTO>();


							// Setting the reader here means the finally block deletes the result
							// file, even if processing fails partway.
							dtoXmlReader = new FileDTOXmlReader(strDeployCopyFilesResultFilePath);
							dtoXmlReader.ReadFileCopyResultXML(out failedToCopyFileDTOList, out successFulCopyFileDTOList, out destinationExistedBeforeFileDTOList);

							m_nlog.Info("Number of NMEA Service successful file copies: {0}",successFulCopyFileDTOList.Count);
							m_nlog.Info("Number of NMEA Service failed file copies: {0}",failedToCopyFileDTOList.Count);
							
							// Log the different lists
							StringBuilder successfulCopyFilesStringBuilder = new StringBuilder();
							successfulCopyFilesStringBuilder.AppendLine("NMEA Service successful file copies:");
							List<int> successfulCopyFileDTOIdList = new List<int>();
							foreach (FileDTO fileDTO in successFulCopyFileDTOList)
							{
								successfulCopyFilesStringBuilder.AppendLine(fileDTO.SourceFilePath);
								successfulCopyFileDTOIdList.Add(fileDTO.FileID);
							}
							m_nlog.Info(successfulCopyFilesStringBuilder.ToString());
							
							StringBuilder failedCopyFilesStringBuilderErrorMsg = new StringBuilder();
							// Only the failed file copies' IDs should be included as the error will be used when inserting into database.
							StringBuilder failedCopyFilesStringBuilderIdsOnly = new StringBuilder();
							failedCopyFilesStringBuilderErrorMsg.AppendLine("NMEA Service failed file copies for the following file IDs and filenames:");
							// Add the key to the language macro to avoid creating a new option field for each different error 
							// and at the same time still be able to translate it.
							failedCopyFilesStringBuilderErrorMsg.Append(WelmeRelDeployException.PredefinedLangKeys.EX_NMEA_SERVICE_FILE_COPY + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + "IDs:");
							foreach (FileDTO fileDTO in failedToCopyFileDTOList)
							{
								failedCopyFilesStringBuilderErrorMsg.AppendLine(string.Format("ID:{0}, Filename:{1}", fileDTO.FileID, fileDTO.SourceFilePath));
								// Builds a comma-separated ID list. For example, failed IDs 4 and
								// 9 give "4,9," and TrimEnd later turns that into "4,9".
								failedCopyFilesStringBuilderIdsOnly.Append(string.Format("{0},", fileDTO.FileID));
							}
							String failedCopyFilesLogMessage = failedCopyFilesStringBuilderErrorMsg.ToString();
							if (failedToCopyFileDTOList.Count > 0)
							{
								m_nlog.Error(failedCopyFilesLogMessage);
							}

							if (successfulCopyFileDTOIdList.Count > 0)
							{
								// Increase ref count and mark as deployed
								DeployPackageManager deployPackageManager = new DeployPackageManager();
								
                                // Remove files from destination existed initally if they will get a ref count greater than one.
								if (destinationExistedBeforeFileDTOList.Count > 0)
								{
                                    // Files that the service reports as already present at their
                                    // destination.
                                    List<int> destinationExistedBeforeFileIds = destinationExistedBeforeFileDTOList.ConvertAll(deployPackageFile => deployPackageFile.FileID);

									// Check if any file copies will recieve a ref count greater than 0
									List<DeployPackageFileBag> deployPackageFileBagsShouldKeepDestinationExistedInitally = deployPackageManager.GetDeployPackageFiles(destinationExistedBeforeFileIds);
									
									// Re-reads the rows before the increment below. A count of 1
									// means some other package already holds the file through this
									// package-tracked copy. Those files drop out of the list and
									// are not flagged as pre-existing.
									List<DeployPackageFileBag> deployPackageFileBagsShouldNotKeepDestinationExistingInitally = deployPackageFileBagsShouldKeepDestinationExistedInitally.FindAll(deployPackageFileBag => deployPackageFileBag.DestinationRefCount == 1);
									List<int> deployPackageFileIdsShouldNotKeepDestinationExistingInitally = deployPackageFileBagsShouldNotKeepDestinationExistingInitally.ConvertAll(deployPackageFileBag => deployPackageFileBag.ID);
									if (deployPackageFileBagsShouldNotKeepDestinationExistingInitally != null)
									{
										foreach (int deployPackageFileIdShouldNotKeepDestinationExistingInitally in deployPackageFileIdsShouldNotKeepDestinationExistingInitally)
										{
											destinationExistedBeforeFileIds.Remove(deployPackageFileIdShouldNotKeepDestinationExistingInitally);
										}

									}
									// This runs before the count increase, so the filter above
									// sees the counts as they were before this copy.
									deployPackageManager.SetDeployPackageFileDestinationExistedInitally(destinationExistedBeforeFileIds);
								}

                                deployPackageManager.SetDeployPackageFilesCopiedIncreaseRefCount(successfulCopyFileDTOIdList);
							}
							
							if (failedToCopyFileDTOList.Count > 0)
							{
								// A partial failure never sends "finished". The successful copies
								// above have still been counted.
								sendCmdQueueFinished = false;
								try
								{
									if (latestCmdQueueItem != null)
									{
										m_nlog.Info("Sending deploy operation error to command framework");
										// Only the IDs are sent, with the trailing comma removed,
										// because this text is stored in the database.
										DeployOperationExecuter.SendDeployOperationError(latestCmdQueueItem, Name,failedCopyFilesStringBuilderIdsOnly.ToString().TrimEnd(','));
									}

								}
								catch (Exception x)
								{
									m_nlog.ErrorException(x.GetType().ToString(), x);
									string strError = string.Format("Error sending device installer operation Error " + Name + ". Message:{0}", x.Message);
									m_nlog.Error(strError);
									throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SEND_OPERATIONERROR_COPYFILES + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + x.Message);
								}
							}
						}

						// We can not send cmd queue finished if we could not copy files successfully. If we can not copy files successfully, 
						// then let the countdown fail timer send an error when time runs out.

						if (sendCmdQueueFinished)
						{
							// Send operation successfull
							try
							{
								if (latestCmdQueueItem != null)
								{
									m_nlog.Info("Sending deploy operation " + Name + " finished to command framework");
									DeployOperationExecuter.SendDeployOperationFinished(latestCmdQueueItem, Name);
								}

							}
							catch (Exception x)
							{
								m_nlog.ErrorException(x.GetType().ToString(), x);
								string strError = string.Format("Error sending device installer state Finished " + Name + ". Message:{0}", x.Message);
								m_nlog.Error(strError);
								throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_COPYFILES + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + x.Message);
							}
						}
					}
					finally
					{
						// Only the result file is deleted. copyfiles.xml is left where it is.
						if (dtoXmlReader != null)
						{
							// Clean up files (also existed in failure cases)
							dtoXmlReader.DeleteXmlFile();
						}
					}
				}
			}
		}

		/// <summary>
		/// Defines whether the event should be handled even if StepDesc is not "Executing " + this.Name
		/// It is useful when running unit tests as the StepDesc is not set in them
		/// </summary>
		private static bool AlwaysHandleObjectEvent
		{
			get { return s_bAlwaysHandleObjectEvent; }
			set { s_bAlwaysHandleObjectEvent = value; }
		}
	}
}
