using Privitix.IO;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online;
using Privitix.ObjectEvent;
using WelmeRel.Online.Command;
using Privitix.Configuration;
using Privitix.Restarter.Client;

namespace WelmeRel.Deploy.Operation
{
	/// <summary>
	/// Cold "delete" (removal) of DeployPackageFiles for a particular deploy package in the database.
	/// The physical files will not get deleted by this operation.
	/// </summary>
	[Loadable (Installable = true)]
	public class ColdDeleteFilesOperation : DeployOperation, ISubscriber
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
                return "ColdDeleteFiles";
			}
		}

		public override void Execute(List<DeployOperationParameter> lstParameters)
		{
            m_nlog.Info("Execute ColdDeleteFiles");

			// DeployPackageID is not validated here. If it is missing, the parse below throws.
			ValidateParameterNotMissing(lstParameters, "SysMonitorServerName", "RestarterListenerPort");
			
			// Get all the input parameters			
			string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
			string strStepIndex = GetValue(lstParameters, "StepIndex");
			string strSysMonitorServerName = GetValue(lstParameters, "SysMonitorServerName");
			string strRestarterListenerPort = GetValue(lstParameters, "RestarterListenerPort");
			string strNMEAServiceIP = GetValue(lstParameters, "NMEAServiceIP"); // Optional
			
			// Start execution of the operation.
			int deployPackageID = Int32.Parse(strDeployPackageID);

			List<FileDTO> filesToDelete = new List<FileDTO>();

			DeployPackageManager deployPackageManager = new DeployPackageManager();

			// Deleting packages with category == Core or category == ServerUpgrade is prohibited.
			DeployPackageBag deployPackageBag = deployPackageManager.GetDeployPackage(deployPackageID, false);
			// An unknown package ID leaves deployPackageBag as null, and reading it throws
			// NullReferenceException here. The copy operation checks for null instead.
			if (deployPackageBag.Category == DeployPackageCategory.Core || deployPackageBag.Category == DeployPackageCategory.ServerUpgrade)
			{
				// The format string has no placeholder, so the package ID is never shown in the
				// message.
				throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_FILE_DELETE_OF_CORE_FILES_NOT_PERMITTED + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + string.Format("Deleting core files is not permitted.", deployPackageID));
			}

			List<int> alreadyMarkedAsCopiedFiles = new List<int>();
			// Get all files in the category 
			foreach (DeployPackageFileBag deployPackageFile in deployPackageBag.DeployPackageFiles)
			{
				// Check deployed flag. If was marked as deployed then it should be marked as undeployed and decrease ref count.
				if (deployPackageFile.Copied)
				{
					try
					{
						string sourceFilePath = deployPackageFile.SourceFilePath;
						if (sourceFilePath == null)
						{
							throw new DeployOperationException("Source file path was null");
						}
						sourceFilePath = (Path.IsPathRooted(sourceFilePath)) ? sourceFilePath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, sourceFilePath);
						
						string directoryPath = deployPackageFile.DestinationRootDirectoryPath;

						if (directoryPath == null)
						{
							throw new DeployOperationException("The file destination root directory path was null. This could possibly be the result of a manual database update because of change of installation directory. Please check database integrity.");
						}

						directoryPath = (Path.IsPathRooted(directoryPath)) ? directoryPath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, deployPackageFile.DestinationRootDirectoryPath);

						string destinationFileFullName = Path.Combine(directoryPath, deployPackageFile.DestinationRootRelativeFilePath);
						// Only the database rows change here. The physical file is removed by the
						// NMEA service on restart, and only for the files listed.
						FileInfo fileInfo = new FileInfo(destinationFileFullName);

						// Check if the file exists only as an additional security in case we call the cold delete twice
						if (fileInfo.Exists)
						{
							// Check if this copy procedure actually copied the file to the destination, is so send the file to the NMEA service to remove. Do not remove it just because this copy procedure marked it as deployed.
							// In other words: If this copy procedure would mark the file as copied, and it already exists in the destination (DestinationExistedInitially) 
							// don't add it to the files to delete.
							// This is to prevent non copied files to be removed.
							if (deployPackageFile.DestinationRefCount == 1 && deployPackageFile.DestinationExistedInitially == false)
							{
								// Add to delete list to NMEA service
								filesToDelete.Add(new FileDTO(deployPackageFile.ID, sourceFilePath, destinationFileFullName));
							}
							else
							{
								// Just mark as not copied
								alreadyMarkedAsCopiedFiles.Add(deployPackageFile.ID);
							}
						}
						else
						{
							// A file that the database said was copied was not found, so just mark it as not copied.
							alreadyMarkedAsCopiedFiles.Add(deployPackageFile.ID);
						}
					}
					catch(Exception x)
					{
						m_nlog.ErrorException(x.GetType().ToString(),x);
						string strMsg = string.Format("Could not cold delete deploy package file ID {0} of deploy package {1}. Message {2}", deployPackageFile.ID, deployPackageBag.Name, x.Message);
						m_nlog.Error(strMsg);
						// This rethrow resets the stack trace. One bad file aborts before any
						// count is decreased.
						throw x;
					}						
				}
			}

			if (alreadyMarkedAsCopiedFiles.Count > 0)
			{
				// The files will not be copied mark them that.
				try
				{
					// Ref-count-only releases are applied now. Physically deleted files are
					// decreased only after the service confirms them in OnEvent.
					deployPackageManager.SetDeployPackageFilesNotCopiedDecreaseRefCount(alreadyMarkedAsCopiedFiles);
				}
				catch (Exception x)
				{
					m_nlog.ErrorException(x.GetType().ToString(), x);
					string strMsg = string.Format("Error updating database to decrease ref count and mark deployed false for deploy package files. Message:{0}", x.Message);
					m_nlog.Error(strMsg);
					throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DECREASE_REFCOUNT_MARKUNDEPLOYED + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + x.Message);
				}
			}

			// This path is built from the installation root, whereas the copy operation uses
			// ServerConfiguration.DeployAbsolutePath. Both operations rely on the two resolving to
			// the same folder as the service.
			string strDeployFolderPath = ServerConfiguration.InstallationRootAbsolutePath + "\\Deploy";
			string strFileListXmlPath = strDeployFolderPath + "\\deletefiles.xml";

			FileDTOXmlWriter fileDTOXmlWriter = null;
			try
			{
				fileDTOXmlWriter = new FileDTOXmlWriter(strFileListXmlPath);
				// Written even when the list is empty, so the restart still triggers "Started" and
				// the step can report finished.
				fileDTOXmlWriter.WriteFileDeleteXML(filesToDelete);
			}
			catch(Exception x)
			{
				m_nlog.ErrorException(x.GetType().ToString(),x);
				string strError = string.Format("Error writing XML file {0} that specifies which deploy package files that should be deleted by NMEA service. Message:{1}", strFileListXmlPath, x.Message);
				m_nlog.Error(strError);
				throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_WRITE_DELETEFILESXML + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + x.Message);
			}
			
			// Files should be deleted when the NMEA service starts up. Restart it now.
			string strServiceName = "Privitix NMEA Service";
			try
			{
				// The command is RESTART with a 120000 ms client timeout. The reply status is only
				// logged.
				int iRestarterListenerPort = Int32.Parse(strRestarterListenerPort);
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

		public override void Install(Privitix.Reflection.LoadableType loadableType)
		{
			// Register event handler (subscription) to know when the NMEA service is restarting.
			ObjectEventManager objectEventManager = new ObjectEventManager();
			// Subscribes to the NMEA service singleton's "Started" event, so the delete results
			// reach OnEvent.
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
		/// Name.GetHashCode() is not guaranteed to be stable across .NET runtimes or processes.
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

		public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
		{
			// Handle "Started" event from NMEA service.
			if (sender is GateApplication && strOperation.Equals("Started"))
			{
				// Get the deploy package installer cmd queue item
				CmdQueueItemBag latestCmdQueueItem = DeployOperationExecuter.GetLatestDeployPackageInstallerCmdQueueItem();

				// Only acts while the queue step says this operation is executing, because the
				// copy operation receives the same event.
				if (AlwaysHandleObjectEvent || (latestCmdQueueItem != null && latestCmdQueueItem.StepDesc != null && latestCmdQueueItem.StepDesc.Equals("Executing " + Name)))
				{
					// Stays true when there is no result file. In that case the step is reported
					// finished with no further count changes.
					bool sendCmdQueueFinished = true; // We will set it to false if we could not delete all files. The count-down-fail-time will then send an error after some time.


					string strDeployFolderPath = ServerConfiguration.InstallationRootAbsolutePath + "\\Deploy";
					string strDeployDeleteFilesResultFilePath = strDeployFolderPath + "\\deletefiles_result.xml";
					FileDTOXmlReader dtoXmlReader = null;

					try
					{
						FileInfo deployDeleteFilesResultFileInfo = new FileInfo(strDeployDeleteFilesResultFilePath);
						if (deployDeleteFilesResultFileInfo.Exists)
						{
							// Setting the reader here means the finally block deletes the result
							// file, even if processing fails partway.
							dtoXmlReader = new FileDTOXmlReader(strDeployDeleteFilesResultFilePath);
							List<FileDTO> failedToDeleteFileDTOList = new List<FileDTO>();
							List<FileDTO> successFulDeleteFileDTOList = new List<FileDTO>();

							dtoXmlReader.ReadFileDeleteResultXML(out failedToDeleteFileDTOList, out successFulDeleteFileDTOList);

							m_nlog.Info("Number of NMEA Service successful file deletes: {0}",successFulDeleteFileDTOList.Count);
							m_nlog.Info("Number of NMEA Service failed file deleted: {0}",failedToDeleteFileDTOList.Count);

							// Log the different lists
							StringBuilder successfulDeleteFilesStringBuilder = new StringBuilder();
							successfulDeleteFilesStringBuilder.AppendLine("NMEA Service successful file deletes:");
							List<int> successfulDeleteFileDTOIdList = new List<int>();
							foreach (FileDTO fileDTO in successFulDeleteFileDTOList)
							{
								successfulDeleteFilesStringBuilder.AppendLine(fileDTO.SourceFilePath);
								successfulDeleteFileDTOIdList.Add(fileDTO.FileID);
							}
							m_nlog.Info(successfulDeleteFilesStringBuilder.ToString());

							StringBuilder failedCopyFilesStringBuilderErrorMsg = new StringBuilder();
							// Only the failed file deletes' IDs should be included as the error will be used when inserting into database.
							StringBuilder failedCopyFilesStringBuilderIdsOnly = new StringBuilder();
							failedCopyFilesStringBuilderErrorMsg.AppendLine("NMEA Service failed file deletes for the following file IDs and filenames:");
							// Add the key to the language macro to avoid creating a new option field for each different error 
							// and at the same time still be able to translate it.
							failedCopyFilesStringBuilderErrorMsg.Append(WelmeRelDeployException.PredefinedLangKeys.EX_NMEA_SERVICE_FILE_DELETE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + "IDs:");
							foreach (FileDTO fileDTO in failedToDeleteFileDTOList)
							{
								failedCopyFilesStringBuilderErrorMsg.AppendLine(string.Format("ID:{0}, Filename:{1}", fileDTO.FileID, fileDTO.SourceFilePath));
								failedCopyFilesStringBuilderIdsOnly.Append(string.Format("{0},",fileDTO.FileID));
							}
							String failedCopyFilesLogMessage = failedCopyFilesStringBuilderErrorMsg.ToString();
							if (failedToDeleteFileDTOList.Count > 0)
							{
								m_nlog.Error(failedCopyFilesLogMessage);
							}

							if (successfulDeleteFileDTOIdList.Count > 0)
							{
								// Decrease ref count and mark as not deployed
								DeployPackageManager deployPackageManager = new DeployPackageManager();
								
								// Only confirmed deletions lose their reference. Files that failed
								// to delete keep their copied flag and their count.
								deployPackageManager.SetDeployPackageFilesNotCopiedDecreaseRefCount(successfulDeleteFileDTOIdList);
							}

							if (failedToDeleteFileDTOList.Count > 0)
							{
								// A partial failure never sends "finished". The successful
								// deletions above have still been applied.
								sendCmdQueueFinished = false;
								try
								{
									if (latestCmdQueueItem != null)
									{
										m_nlog.Info("Sending deploy operation error to command framework");
										// Sends only the failed IDs, comma-separated with the
										// trailing comma removed. For example, "4,9".
										DeployOperationExecuter.SendDeployOperationError(latestCmdQueueItem, Name,failedCopyFilesStringBuilderIdsOnly.ToString().TrimEnd(','));
									}

								}
								catch (Exception x)
								{
									m_nlog.ErrorException(x.GetType().ToString(), x);
									string strError = string.Format("Error sending device installer operation Error " + Name + ". Message:{0}", x.Message);
									m_nlog.Error(strError);
									throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SEND_OPERATIONERROR_DELETEFILES + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + x.Message);
								}
							}
						}

						// We can not send cmd queue finished if we could not delete all files. If we can not delete all files, then let 
						// the countdown fail timer send an error when time runs out.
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
								throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_DELETEFILES + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + x.Message);
							}
						}
					}
					finally
					{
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
