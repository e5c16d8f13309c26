using Privitix.IO;
using System;
using System.Collections.Generic;
using NLog;
using System.IO;
using System.Linq;
using Privitix.Message;
using Privitix.Nmea;
using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy.Command
{
    /// <summary>
    /// Delete deploy package command
    /// </summary>
    [Privitix.Reflection.LoadableAttribute(Installable = true, Description = "Deletes a deploy package files from the system, including its deploy package files in the database, the database and its directory.")]
    public class DeleteDeployPackageCmdExe : WelmeRel.Online.Command.Outgoing.OutgoingSystemCmd
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        private int m_iDeployPackageID;

        /// <summary>
        /// Processes all NMEA Sentences received from the client during the process. 
        /// Component-controlled only!
        /// </summary>
        /// <param name="sentence">An NMEA sentence</param>
        protected override void DoProcessSentence(Privitix.Nmea.Sentence sentence)
        {
            // Only FRVAL sentences are read here; any other sentence is ignored, so the ID stays 0
            // unless a DeployPackageID value arrives.
            if (FRVAL.IsFRVAL(sentence))
            {                
                try
                {
                    FRVAL frVal = new FRVAL(sentence);
                    if (frVal.IsName("DeployPackageID"))
                    {
                        // int.Parse throws on a non-numeric or overflowing value; the catch below
                        // logs it and leaves the previously stored ID unchanged.
                        m_iDeployPackageID = int.Parse(frVal.Value);
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.Error("Could not parse FRVAL from sentence. Error message: {0}", ex.Message == null ? "" : ex.Message);
                }
            }
        }

        /// <summary>
        /// Commit the command on the server-side. Starts the cold delete files operation for the
        /// deploy package stored from ProcessSentence.
        /// ExecuteMode must be CmdQueue!
        /// </summary>
        public override void Commit()
        {
            DeployPackageManager deployPackageManager = new DeployPackageManager();
            // With an ID of 0 (no FRVAL received) this lookup is expected to return null, which
            // takes the not-found branch and throws before base.Commit runs.
            DeployPackageBag deployPackageBag = deployPackageManager.GetDeployPackage(m_iDeployPackageID, false);

            if (deployPackageBag != null)
            {
                DeployCmdQueueCustomStateDeployPackageParser dataObject = new DeployCmdQueueCustomStateDeployPackageParser();
                dataObject.SetDeployPackageID(m_iDeployPackageID);
                dataObject.SetDeployPackageName(deployPackageBag.Name);
                // The same custom state string is passed to every progress update here and in
                // PendingCommit, so the client can tie each update to this package's ID and name.
                string strCustomState = dataObject.ToString();
                // tell the client the progress of the command execution
                UpdateProgress(0, 2, "Deleting deploy package " + deployPackageBag.Name, strCustomState);

                ColdDeleteFilesOperation coldDeleteFilesOperation = new ColdDeleteFilesOperation();

                DeployOperationExecuter dpoExecuter = new DeployOperationExecuter();

                // Create the list of operation parameters to be used by the given deploy operation
                List<DeployOperationParameter> dpoParameters = new List<DeployOperationParameter>();

                // The operation reads the package from the parameter list, so the ID must be sent
                // as a string; StepIndex "1" is the step the installer later reports back in field
                // 3 of its FRROW reply.
                dpoParameters.Add(new DeployOperationParameter("DeployPackageID", deployPackageBag.ID.ToString()));
                dpoParameters.Add(new DeployOperationParameter("StepIndex", "1"));
                dpoParameters.Add(new DeployOperationParameter("SysMonitorServerName", "localhost"));
                dpoParameters.Add(new DeployOperationParameter("RestarterListenerPort", "11300"));

                // Runs without waiting; the outcome arrives later as an FRROW sentence handled by
                // PendingCommit, so Commit only reports step 1 of 2 as started.
                dpoExecuter.ExecuteAsync(coldDeleteFilesOperation, dpoParameters);

                UpdateProgress(1, 2, "Executing " + coldDeleteFilesOperation.Name, strCustomState);
            }
            else
            {
                string message = string.Format("Deploy package having ID {0} was not found.", m_iDeployPackageID);
                m_nlog.Error(message);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_NOT_FOUND + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + message);
            }

            // Reached only when the package exists; the not-found branch throws first.
            base.Commit();
        }

        /// <summary>
        /// Waits for acknowledgements from the client.
        /// </summary>
        /// <param name="oDeviceData">Incoming data from the client</param>
        /// <param name="strCustomState">The CD queue custom state string</param>
        /// <returns>True if execution finished on the server side; else false</returns>
        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            // Anything that is not a Sentence becomes null and falls through to the unknown-data
            // branch.
            Sentence sentence = oDeviceData as Sentence;
            m_nlog.Info("{0}", sentence);

            // The reply must be an FRROW with exactly 6 fields: device name, package ID, step
            // index, installer state and installer error; any other shape is treated as unknown
            // data.
            if (FRROW.IsFRROW(sentence) && sentence.FieldCount == 6)
            {
                string sDeviceName = sentence.GetField(1);
                int iDeployPackageID = int.Parse(sentence.GetField(2));
                // A reply for a different package must not delete the package this command was
                // created for, so a mismatch aborts the command.
                if (iDeployPackageID != m_iDeployPackageID)
                {
                    string message = string.Format("Deploy package delete out of sync. Command deploy package ID:{0}, Device deploy package ID: {1}", m_iDeployPackageID, iDeployPackageID );
                    m_nlog.Error(message);
                    throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_OUT_OF_SYNC + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + message);
                }

                DeployPackageManager deployPackageManager = new DeployPackageManager();
                DeployPackageBag deployPackageBag = deployPackageManager.GetDeployPackage(m_iDeployPackageID, false);

                int iStepIndex = int.Parse(sentence.GetField(3));
                string strInstallerState = sentence.GetField(4);
                string strInstallerError = sentence.GetField(5);

                // Any state not beginning with "Finished" is a failure; the thrown message is the
                // installer error when set, otherwise the raw state.
                if (!strInstallerState.StartsWith("Finished"))
                {
                    string strErrorMessage = strInstallerState;
                    m_nlog.Error("Deploy package installer device operation " + sDeviceName + " state for deploy package ID {0} was not Finished. Step: {1}. State: {2}.", iDeployPackageID, iStepIndex, strInstallerState);

                    if (!String.IsNullOrEmpty(strInstallerError))
                    {
                        strErrorMessage = strInstallerError;
                        string message = string.Format("There was a deploy package installer device error {0} for deploy package ID:{1} step: {2}", strInstallerError, m_iDeployPackageID, iStepIndex);
                        m_nlog.Error(message);
                    }
                    else
                    {
                        string message = string.Format("The deploy package installer device state was not Finished but there was no installer error set. Installer state: {0} for deploy package ID:{1} step: {2}", strInstallerState, m_iDeployPackageID, iStepIndex);
                        m_nlog.Error(message);
                    }

                    throw new WelmeRelDeployException(strErrorMessage);
                }
                else
                {
                    // Delete the deploy package from the database.
                    m_nlog.Info("Deleting deploy package ID {0} name {1} namespace {2} files from database", m_iDeployPackageID, deployPackageBag.Name, deployPackageBag.Namespace);
                    UpdateProgress(2, 2, "Deleting deploy package files from database", strCustomState);
                    // The database rows are removed before the folder, so a failure while deleting
                    // files leaves no database entry pointing at the package.
                    deployPackageManager.DeleteDeployPackage(m_iDeployPackageID);

                    // Delete the deploy package from the disk.
                    m_nlog.Info("Deleting deploy package ID {0} name {1} namespace {2} from disk", m_iDeployPackageID, deployPackageBag.Name, deployPackageBag.Namespace);
                    UpdateProgress(2, 2, "Deleting deploy package from disk", strCustomState);
                    // A relative config path is resolved against the installation root; for
                    // example "packages/p1/config.xml" becomes that file under the root.
                    string sPath = Path.IsPathRooted(deployPackageBag.ConfigFilePath) ? deployPackageBag.ConfigFilePath : Path.Combine(Privitix.Configuration.ServerConfiguration.InstallationRootAbsolutePath, deployPackageBag.ConfigFilePath);                    

                    FileInfo fileInfo = new FileInfo(sPath);
                    // The whole directory holding the config file is removed; if the config file
                    // is already gone, nothing on disk is touched.
                    if (fileInfo.Exists)
                    {
                        string fileDirectory = fileInfo.DirectoryName;
                        FS.RemoveFiles(fileDirectory);
                    }

                    UpdateProgress(2, 2, "Finished " + Name, strCustomState);
                    m_nlog.Info("Finished " + Name);
                }
            }
            else
            {
                string message = string.Format("Unknown data from device. Sentence:{0}", sentence);
                m_nlog.Error(message);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_UNKNOWN_DATA_FROM_DEVICE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + message);
            }
            // true because this command is finished after processing the first sentence.
            return true;
        }

        /// <summary>
        /// This function executes on the server side after the server has transmitted the command
        /// if RequiresAck is true.
        /// </summary>
        public override void Begin()
        {
        }

        #region Properties

        /// <summary>
        /// Gets wether the server side waits for acknowledgements from client.
        /// </summary>
        public override bool RequiresAck
        {
            // True makes the server wait for the client's FRROW reply, which PendingCommit
            // handles.
            get { return true; }
        }

        /// <summary>
        /// Called from the CmdQueueExe to notify the command it needs to rollback
        /// something that the command has done.
        /// </summary>
        public override void Rollback()
        {
        }

        /// <summary>
        /// Gets the name of this command.
        /// </summary>
        public override string Name
        {
            // For standard custom commands the Name begins with an underscore
            get
            {
                // Must match the command name the builder sends, "_DeleteDeployPackage", so the
                // queue pairs the sent command with this executor.
                return "_DeleteDeployPackage"; 
            }
        }

        /// <summary>
        /// Gets the namespace of this command.
        /// </summary>
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// Gets the CmdQueue execute mode of this command.
        /// </summary>
        public override Privitix.Message.QueueExecuteMode QueueExecuteMode
        {
            // Must be CmdQueue
            get { return QueueExecuteMode.DoNotCare; }
        }
        #endregion
    }
}
