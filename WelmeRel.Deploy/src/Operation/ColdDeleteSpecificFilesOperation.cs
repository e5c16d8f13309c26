/*
 * Schedules deletion of a semicolon-separated list of installation-relative paths, in two phases.
 * Execute adjusts database ref counts for matching deploy package files, deletes matching
 * directories at once, writes the absolute paths of existing files to Deploy\deletefiles.xml and
 * asks a restarter listener to restart the "Privitix NMEA Service". Completion is not reported
 * from Execute: Install subscribes this instance to the "Started" event of the NMEA service
 * application singleton, and OnEvent reports the operation finished once the service is back.
 * FinishedWhenExecuted returning false and StopsNMEAService returning true tell the executer to
 * expect this flow.
 */
using Privitix.IO;
using static Privitix.Serialization.Xml;
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Deploy.Operation
{
    using System;
    using System.Collections.Generic;
    using Privitix.ObjectEvent;
    using Privitix.Reflection;
    using NLog;
    using WelmeRel.Online.Command;
    using WelmeRel.Online;

    using System.IO;
    using Privitix.Configuration;
    using Privitix.Restarter.Client;

    #region ColdDeleteSpecificFilesOperation
    [Loadable(Installable = true)]
    public class ColdDeleteSpecificFilesOperation : DeployOperation, ISubscriber
    {

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public override string Name
        {
            get
            {
                // The name is also matched in OnEvent against the step text "Executing
                // ColdDeleteSpecificFiles", and it is the input to ID, so changing it changes
                // both.
                return "ColdDeleteSpecificFiles";
            }
        }

        /// <summary>
        /// Execute the operation.
        /// </summary>
        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            // Only the presence of the keys is checked, not their values. A DeployPackageID that
            // is not an integer makes the int.Parse below throw a FormatException.
            ValidateParameterNotMissing(lstParameters, new string[] { "Files", "DeployPackageID" });
            string strFilesToDelete = GetValue(lstParameters, "Files");
            int iDeployPackageID = int.Parse(GetValue(lstParameters, "DeployPackageID"));
            // The fallback chain ends in a literal, so the address is never null here. It is the
            // parameter if given, else the ServerAddress app setting, else "localhost".
            string strNmeaServiceIP = GetValue(lstParameters, "NMEAServiceIP") ?? System.Configuration.ConfigurationManager.AppSettings["ServerAddress"] ?? "localhost";
            string strSysMonitorServerName = GetValue(lstParameters, "SysMonitorServerName") ?? "localhost";
            // Kept as a string until it is parsed just before sending the restart command.
            string strRestarterListenerPort = GetValue(lstParameters, "RestarterListenerPort") ?? "11300";

            // With a missing or empty Files value nothing is done: no ref counts change, no XML is
            // written and no restart is sent.
            if (!String.IsNullOrEmpty(strFilesToDelete))
            {
                // remove ';' at end of list
                strFilesToDelete = strFilesToDelete.Trim(new char[] { ';' });
                // write xml file with srcfilepaths to be deleted 
                // The geofenceserver must be restarted and use that step to actually delete the files.

                List<FileDTO> lstDeletedServerFiles = new List<FileDTO>();
                // split and trim all src filenames
                string[] ssArray = Array.ConvertAll<string, string>(strFilesToDelete.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries), input => input.Trim(new Char[] { '\r', '\n', ' ' }));

                // update refcount for files in database
                DeployPackageManager dpm = new DeployPackageManager();
                DeployPackageBag deployPackageBag = null;
                deployPackageBag = dpm.GetDeployPackage(iDeployPackageID, false);

                // Matching is a case-insensitive suffix test. For example, the entry "bin\A.dll"
                // matches a SourceFilePath of "C:\pkg\bin\a.dll".
                foreach (DeployPackageFileBag deployPackageFileBag in deployPackageBag.DeployPackageFiles)
                {
                    foreach (string strFileWithRelativePath in ssArray)
                    {
                        if (deployPackageFileBag.SourceFilePath.ToLowerInvariant().EndsWith(strFileWithRelativePath.ToLowerInvariant()))
                        {
                            int iRefCount = deployPackageFileBag.DestinationRefCount;

                            // The decrement call is made once per unit of DestinationRefCount,
                            // each time with a one-element ID list. A ref count of 3 gives three
                            // calls, and 0 or less gives none.
                            while (iRefCount > 0)
                            {
                                dpm.SetDeployPackageFilesNotCopiedDecreaseRefCount(new List<int>(new int[] { deployPackageFileBag.ID }));
                                iRefCount--;
                            }

                            // Leaves the inner loop after the first matching entry, so each
                            // package file is handled at most once even if several entries match
                            // it.
                            break;
                        }
                    }
                }

                foreach (string strFileWithRelativePath in ssArray)
                {
                    // Path.Combine returns the second argument unchanged when it is rooted, so an
                    // absolute entry ignores the installation root here. The next check catches
                    // that case.
                    string strAbsoluteFilePath = System.IO.Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, strFileWithRelativePath);

                    // Entries resolving outside the installation root, or to the root itself, are
                    // logged and skipped. They are neither listed nor deleted.
                    if (!IsWithinInstallationRoot(strAbsoluteFilePath))
                    {
                        m_nlog.Warn("Skipping path {0} since it is not within the server installation path.", strFileWithRelativePath);
                        continue;
                    }

                    // Existing files are only listed for later deletion. Existing directories are
                    // deleted recursively right away. Paths that exist as neither are skipped
                    // without a message.
                    if (new System.IO.FileInfo(strAbsoluteFilePath).Exists)
                    {
                        lstDeletedServerFiles.Add(new FileDTO(0, string.Empty, strAbsoluteFilePath));
                    }
                    else if (new System.IO.DirectoryInfo(strAbsoluteFilePath).Exists)
                    {
                        System.IO.Directory.Delete(strAbsoluteFilePath, true);
                    }
                }

                // Built with literal backslashes, so this path assumes Windows separators.
                string strXMLDirPath = ServerConfiguration.InstallationRootAbsolutePath + "\\Deploy";
                string strXMLFilePath = strXMLDirPath + "\\deletefiles.xml";
                try
                {
                    // The XML is written even when the list is empty. If writing fails, no restart
                    // is attempted, but ref counts and deleted directories have already changed by
                    // then.
                    FileDTOXmlWriter fileDTOXmlWriter = new FileDTOXmlWriter(strXMLFilePath);
                    fileDTOXmlWriter.WriteFileDeleteXML(lstDeletedServerFiles);
                }
                catch (Exception exFileWrite)
                {
                    m_nlog.ErrorException(exFileWrite.GetType().ToString(), exFileWrite);
                    string strErrMessage = string.Format("Error writing XML file {0} that specifies which deploy package files that should be deleted by NMEA service. Message:{1}", strXMLFilePath, exFileWrite.Message);
                    m_nlog.Error(strErrMessage);
                    // The exception text is the predefined key, the separator and the original
                    // message, in that order.
                    throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_WRITE_DELETEFILESXML + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + exFileWrite.Message);
                }

                // send restart command to restart NMEA Service
                string strNMEAServiceShortName = "Privitix NMEA Service";
                try
                {
                    RestarterCommand command = new RestarterCommand(RestarterAction.Restart, RestarterTarget.Service, strNMEAServiceShortName, null);

                    RestarterClient restarterClient = null;

                    if (strNmeaServiceIP != null)
                    {
                        restarterClient = new RestarterClient(120000, strNmeaServiceIP);
                    }
                    else
                    {
                        restarterClient = new RestarterClient(120000);
                    }

                    // int.TryParse sets the out value to 0 when parsing fails. A port string such
                    // as "abc" therefore gives port 0, not 11300.
                    int iRestarterListenerPort = 11300;
                    int.TryParse(strRestarterListenerPort, out iRestarterListenerPort);

                    // The returned status is only logged. Only an exception from sending leads to
                    // the DeployOperationException below.
                    RestarterResponse response = restarterClient.SendCommand(command, strSysMonitorServerName, iRestarterListenerPort);
                    string strStatus = Enum.GetName(typeof(RestarterStatus), response.Status);

                    m_nlog.Info("A restarter command was sent to Privitix.SysMonitor.Service (server:" + strSysMonitorServerName + " port:" + iRestarterListenerPort + ") to restart the service " + strNMEAServiceShortName + ". Response status was " + strStatus);
                }
                catch (Exception exRestart)
                {
                    m_nlog.ErrorException(exRestart.GetType().ToString(), exRestart);
                    // The message uses the raw port string, which may differ from the parsed port
                    // that was actually used.
                    string strErrMessage = string.Format("Error sending restarter command to Privitix.SysMonitor.Service at server {0} port {1} to restart service {2}. Message:{3}", strSysMonitorServerName, strRestarterListenerPort, strNMEAServiceShortName, exRestart.Message);
                    m_nlog.Error(strErrMessage);
                    throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_RESTARTSERVICE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + exRestart.Message);
                }
            }
        }

        /// <summary>
        /// Normalizes the root (an empty root becomes the current directory) and gives it exactly
        /// one trailing separator. It then requires the candidate's full path to be strictly longer
        /// and to start with that prefix, ignoring case. With root "C:\App", "C:\App\bin\x.dll"
        /// passes, while "C:\AppOld\x.dll" and "C:\App" fail. Path.GetFullPath resolves ".."
        /// segments first, and it throws on malformed paths.
        /// </summary>
        private static bool IsWithinInstallationRoot(string strAbsolutePath)
        {
            string strRoot = ServerConfiguration.InstallationRootAbsolutePath;
            string strRootFull = string.IsNullOrEmpty(strRoot) ? System.IO.Directory.GetCurrentDirectory() : System.IO.Path.GetFullPath(strRoot);
            strRootFull = strRootFull.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string strFull = System.IO.Path.GetFullPath(strAbsolutePath);
            return strFull.Length > strRootFull.Length && strFull.StartsWith(strRootFull, StringComparison.OrdinalIgnoreCase);
        }

        public override void Install(Privitix.Reflection.LoadableType loadableType)
        {
            ObjectEventManager eventManager = new ObjectEventManager();
            // The cast throws if the singleton does not implement IPublisher. Each call creates a
            // new ObjectEventManager for the subscription.
            eventManager.Subscribe((IPublisher)WelmeRel.Online.NmeaServiceApplication.GetNmeaServiceApplicationSingleton(), this, "Started");
        }

        /// <summary>
        /// Returns true if the command is done when executed.
        /// False if an event will signal that the deploy package execution is done.
        /// </summary>
        public override bool FinishedWhenExecuted
        {
            get
            {
                // False makes the executer wait for OnEvent instead of treating Execute's return
                // as completion.
                return false;
            }
        }

        /// <summary>
        /// Method will stop NMEA service.
        /// If return true, method executor must make sure that the command executer is not destroyed while the operation executes.
        /// </summary>
        public override bool StopsNMEAService
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the ID of the unique DeployPackageOperation.
        /// </summary>
        public int ID
        {
            get
            {
                // Derived from the Name string's hash, so every instance shares the same ID within
                // a process.
                return this.Name.GetHashCode();
            }
        }

        #region ISubscriber Members

        /// <summary>
        /// Called when the Event occur that the NMEA service waits for before continuing and delte files.
        /// </summary>
        public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
            // Only a "Started" notification from a GateApplication sender is handled. Any other
            // event is ignored.
            if (sender is WelmeRel.Online.GateApplication && strOperation.Equals("Started")) //The NMEA service is started
            {
                CmdQueueItemBag pCmdBag = DeployOperationExecuter.GetLatestDeployPackageInstallerCmdQueueItem();

                // Reports completion only when the latest installer queue item is at this
                // operation's step. A restart for any other reason leaves the deploy state
                // untouched.
                if (pCmdBag != null && pCmdBag.StepDesc != null && pCmdBag.StepDesc.Equals("Executing " + Name)) // The files has been deleted.
                {
                    FileDTOXmlReader fileReader = null; 
                    try
                    {
                        string strXMLDirPath = ServerConfiguration.InstallationRootAbsolutePath + "\\Deploy";
                        string strXMLFilePath = strXMLDirPath + "\\deletefiles_result.xml";
                        if (new System.IO.FileInfo(strXMLFilePath).Exists)
                        {
                            // The reader is created only so the finally block can delete the
                            // result file. Its content is not read here.
                            fileReader = new FileDTOXmlReader(strXMLFilePath);
                        }

                        // Completion is reported whether or not the result file exists.
                        DeployOperationExecuter.SendDeployOperationFinished(pCmdBag, this.Name);
                    }

                    finally
                    {
                        // Runs even if reporting completion throws. That exception still
                        // propagates out of OnEvent.
                        if (fileReader != null)
                            fileReader.DeleteXmlFile();
                    }
                }
            }
        }

        #endregion
    }
    #endregion
}
