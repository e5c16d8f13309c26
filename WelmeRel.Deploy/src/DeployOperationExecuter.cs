/*
 * Runs deploy operations on pool threads and reports their progress to the server as the state of
 * the deploy package installer device. ExecuteAsync checks the parameters and queues
 * m_DoExecuteDeployOperationAsync. That method opens a database round trip and a session, runs the
 * operation, and raises DeployOperationCompleted. The constructor's own handler then pushes a
 * state to the server when the run failed or the operation finishes on execution. The static Send
 * helpers load the installer user and device, can read the device's command queue status as FRVAL
 * sentences, and send a Finished or Failed state through m_SendDeviceStateToServer, which writes
 * one $FRROW sentence. A static lock guards the error field and the completed handler, and a
 * static auto-reset event lets only one thread send device state at a time.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy.Operation;
using System.Threading;
using Privitix.Threading;
using WelmeRel.Online;
using Privitix.Directory;
using Privitix.DAO;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Command;
using Privitix.Message;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Executes one deploy operation
    /// </summary>
    public class DeployOperationExecuter
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Shared by every instance because it is static. It guards reads of Error, the reset and
        /// queuing in ExecuteAsync, and the whole completed handler, so the handlers of different
        /// executers also run one at a time.
        /// </summary>
        private static object m_sLock = new object();
        /// <summary>
        /// Set by m_LogSetErrorAndState when execution or event raising fails; it is reset when
        /// a new operation is queued by ExecuteAsync.
        /// </summary>
        private Exception m_exError = null;

        /// <summary>
        /// Starts signaled, so the first WaitOne in m_SendDeviceStateToServer passes at once. As an
        /// auto-reset event it lets one waiter through per Set, so state sends from all threads and
        /// instances go one after another.
        /// </summary>
        private static AutoResetEvent m_sDeviceDataSentToServer = new AutoResetEvent(true);

        public DeployOperationExecuter()
        {
            // Hooks the executer's own handler first in the invocation list. On every raise the
            // device state is therefore pushed before any handler that callers add later runs.
            this.DeployOperationCompleted += new DeployOperationCompletedEventHandler(m_DeployOperationExecuter_DeployOperationCompleted);
        }
        /// <summary>
        /// Occurs after the deploy operation has done. This is not raied if operation is done async.
        /// </summary>
        public event DeployOperationCompletedEventHandler DeployOperationCompleted;
        /// <summary>
        /// Occurs after async thread executing deploy operation finish. If a error occured this property contains the exception
        /// </summary>
        public Exception Error
        {
            get
            {
                // The value is null both before any failure and after ExecuteAsync clears it for a
                // new run.
                using (TimedLock.Lock(m_sLock, "Multiple threads getting exception error"))
                {
                    return m_exError;
                }
            }
        }
        /// <summary>
        /// Executes deploy operation async. 
        /// </summary>
        /// <param name="deployOperation">The deploy operation to execute</param>
        /// <param name="lstParameters">The parameters used when executing the deploy operation. List must contain minimum DeployPackageID and StepIndex</param>
        /// <exception cref="WelmeRelDeployException">Thrown If unexpected error happens</exception>
        public void ExecuteAsync(DeployOperation deployOperation, List<DeployOperationParameter> lstParameters)
        {
            if (m_nlog.IsDebugEnabled)
                m_nlog.Debug("Enter");

            #region Parameter checking
            // A null list is rejected before the key lookups, which would otherwise call Find on
            // null.
            if (lstParameters == null)
            {
                string strError = "Deploy operation parameter list can not be null";
                m_nlog.Error(strError);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOYOPERATIONEXECUTER_ARGUMENT + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
            }
            // Keys are matched case-sensitively, and Find returns only the first match, so a
            // duplicate DeployPackageID later in the list is ignored.
            DeployOperationParameter deployPackageIDParameter = lstParameters.Find(delegate(DeployOperationParameter parameter) { return parameter.Key.Equals("DeployPackageID"); });
            if (deployPackageIDParameter == null)
            {
                string strError = string.Format("Deploy package ID missing.");
                m_nlog.Error(strError);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOYOPERATIONEXECUTER_ARGUMENT + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
            }
            // The predicate parses each StepIndex value, so a non-numeric value throws a
            // FormatException from here. A StepIndex of 0 or below counts as missing, and the
            // first positive one wins.
            DeployOperationParameter stepIndexParameter = lstParameters.Find(delegate(DeployOperationParameter parameter) { return parameter.Key.Equals("StepIndex") && int.Parse(parameter.Value) > 0; });
            if (stepIndexParameter == null)
            {
                string strError = string.Format("Step index can not be zero or negative. DeployPackageID:{0}", deployPackageIDParameter.Value);
                m_nlog.Error(strError);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOYOPERATIONEXECUTER_ARGUMENT + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
            }

            // Checked last so the error text can name the package. The package ID is parsed here,
            // so a non-numeric value fails with a FormatException.
            if (deployOperation == null)
            {
                string strError = string.Format("Deploy operation can not be null. DeployPackageID:{0}", int.Parse(deployPackageIDParameter.Value));
                m_nlog.Error(strError);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOYOPERATIONEXECUTER_ARGUMENT + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
            }
            #endregion

            // Clearing the error and queuing happen under the shared lock, so a completed handler
            // holding that lock reads a stable Error while it decides what to send.
            using (TimedLock.Lock(m_sLock, "Multiple threads executing deploy operation asynchronously."))
            {                
                // Element order must match the unpacking in m_DoExecuteDeployOperationAsync. For
                // DeployPackageID "7" and StepIndex "2" the state is {7, 2, operation, list}.
                object[] state = new object[] { int.Parse(deployPackageIDParameter.Value), int.Parse(stepIndexParameter.Value), deployOperation, lstParameters }; 
                // Error is reset for each queued run. Because it is an instance field, overlapping
                // runs on one executer share it, and the latest failure recorded wins.
                m_exError = null;
                // Returns as soon as the work item is queued. The caller learns the outcome
                // through DeployOperationCompleted and Error.
                ThreadPool.QueueUserWorkItem(new WaitCallback(m_DoExecuteDeployOperationAsync), state);
            }
        }
        /// <summary>
        /// Gets the cmd queue item bag for the command sent to deploy package installer device, null if no 
        /// command has been sent yet. 
        /// </summary>
        /// <returns>Cmd queue item, null if no command has been sent yet</returns>
        /// <exception cref="WelmeRelDeployException">Thrown If unexpected error happens.</exception>
        public static CmdQueueItemBag GetLatestDeployPackageInstallerCmdQueueItem()
        {
            if (m_nlog.IsDebugEnabled)
                m_nlog.Debug("Enter");
            CmdQueueItemBag cmdQueueItemBag = null;

            Device deployPackageInstallerDevice = null;
            GateUser deployPackageInstallerUser = null;
            // Each of these values stays null if the server reply lacks that FRVAL name.
            string stepCurrent = null;
            string stepMax = null;
            string stepDesc = null;
            string activity = null;
            string status = null;
            string command = null;
            string errordesc = null;
            string customstate = null;
            try
            {
                // The user is looked up by the fixed installer username and the device by its
                // fixed name under that user. A failure here is logged and rethrown as caught.
                deployPackageInstallerUser = new GateUser();
                deployPackageInstallerUser.LoadByUsername(WelmeRel.Online.GateUser.DEPLOYPACKAGEINSTALLER_USERNAME);
                deployPackageInstallerDevice = new Device();
                deployPackageInstallerDevice.LoadByNameAndOwner("_DEPLOYPACKAGEINSTALLERDEVICE", deployPackageInstallerUser);
            }                    
            catch (Exception exLoadDeployInstallerDevice)
            {
                m_nlog.ErrorException(exLoadDeployInstallerDevice.GetType().ToString(), exLoadDeployInstallerDevice);
                m_nlog.Error("Error loading deploy package installer device.");
                throw exLoadDeployInstallerDevice;
            }
            // Declared outside the try so the bag can be built from the reply after the query.
            GenericCmd cmdReturned = null;
            try
            {
                if (deployPackageInstallerDevice != null)
                {
                    // Connects as the user of the current session, not as the device, and asks the
                    // server for the command queue status of the installer device.
                    WelmeRelClientDirect c = new WelmeRelClientDirect();
                    c.Connect(Session.CurrentSession.User as GateUser);
                    CmdQueueStatusCmdBuilder cmdBuilderCmdQueueStatus = new CmdQueueStatusCmdBuilder("device", deployPackageInstallerDevice.ID, true);
                    cmdReturned = c.CmdToServer(cmdBuilderCmdQueueStatus);

                    Sentence sentence = null;
                    int i = 0;
                    FRVAL frvalTemp = null;
                    // Reads sentences by index until ToSentence returns null. Non-FRVAL sentences
                    // are skipped, and when a name repeats, the last value wins.
                    while ((sentence = cmdReturned.ToSentence(i)) != null)
                    {
                        if (FRVAL.IsFRVAL(sentence))
                        {
                            frvalTemp = new FRVAL(sentence);
                            // Names are compared upper-cased, so a name in any letter case
                            // matches; names not listed are ignored.
                            switch (frvalTemp.Name.ToUpper())//The FRVAL names
                            {
                                case "STEPCURRENT":
                                    stepCurrent = frvalTemp.Value;
                                    break;
                                case "STEPMAX":
                                    stepMax = frvalTemp.Value;
                                    break;
                                case "STEPDESC":
                                    stepDesc = frvalTemp.Value;
                                    break;
                                case "ACTIVITY":
                                    activity = frvalTemp.Value;
                                    break;
                                case "STATUS":
                                    status = frvalTemp.Value;
                                    break;
                                case "COMMAND":
                                    command = frvalTemp.Value;
                                    break;
                                case "ERRORDESC":
                                    errordesc = frvalTemp.Value;
                                    break;
                                case "CUSTOMSTATE":
                                    customstate = frvalTemp.Value;
                                    break;
                            }
                        }
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Query and parsing failures are logged and rethrown as caught.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get command queue status for deploy package installer device.");
                throw ex;
            }

            // No bag is built when the reply holds no sentences, so the caller gets null.
            if (cmdReturned != null && cmdReturned.SentenceCount > 0)
            {
                // A missing step value becomes 0, and a missing status becomes the DeliveryStatus
                // with value 0. A present status must match a member name, since Enum.Parse is
                // called without ignoring case, and step values must be numeric or int.Parse
                // throws. The date fields are DateTime.MinValue and the first ID is 0.
                cmdQueueItemBag = new CmdQueueItemBag(0, command, stepCurrent != null ? int.Parse(stepCurrent) : 0, stepMax != null ? int.Parse(stepMax) : 0,
                    stepDesc, errordesc, deployPackageInstallerDevice.ID, deployPackageInstallerDevice.DeviceName, deployPackageInstallerUser.ID, deployPackageInstallerUser.Username, status != null ? (DeliveryStatus)Enum.Parse(typeof(DeliveryStatus), status) : 0,
                    true, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, 0, customstate);
            }

            return cmdQueueItemBag;
        }
        /// <summary>
        /// Sends the deploy operation finished state to the deploy package installer device on command framework. Only sends if current state is of the type Executing <deployoperationName> and
        /// and the deployOperationName and iDeployPackageID corresponds with the state.
        /// </summary>
        /// <param name="strDeployOperationName">Name of the deploy operation to check state of.</param>
        /// <exception cref="WelmeRelDeployException">Thrown If unexpected error happens.</exception>
        public static void SendDeployOperationFinished(string strDeployOperationName)
        {
            if (m_nlog.IsDebugEnabled)
                m_nlog.Debug("Enter");
            #region Parameter checking
            // Only the operation name is checked. The package and step are read from the device's
            // current queue status.
            if (string.IsNullOrEmpty(strDeployOperationName))
                throw new ArgumentException("DeployOperationName can not be null or empty.");

            #endregion

            Device deployPackageInstallerDevice = null;            
            string command = null;
            string stepCurrent = null;
            string customstate = null;
            string stepDesc = null;
            try
            {
                // Same installer user and device lookup as
                // GetLatestDeployPackageInstallerCmdQueueItem; a failure is logged and rethrown.
                GateUser deployPackageInstallerUser = new GateUser();
                deployPackageInstallerUser.LoadByUsername(WelmeRel.Online.GateUser.DEPLOYPACKAGEINSTALLER_USERNAME);
                deployPackageInstallerDevice = new Device();
                deployPackageInstallerDevice.LoadByNameAndOwner("_DEPLOYPACKAGEINSTALLERDEVICE", deployPackageInstallerUser);
            }
            catch (Exception exLoadDeployInstallerDevice)
            {
                m_nlog.ErrorException(exLoadDeployInstallerDevice.GetType().ToString(), exLoadDeployInstallerDevice);
                m_nlog.Error("Error loading deploy package installer device.");
                throw exLoadDeployInstallerDevice;
            }
            try
            {            
                if (deployPackageInstallerDevice != null)
                {
                    WelmeRelClientDirect c = new WelmeRelClientDirect();
                    c.Connect(Session.CurrentSession.User as GateUser);
                    CmdQueueStatusCmdBuilder cmdBuilderCmdQueueStatus = new CmdQueueStatusCmdBuilder("device", deployPackageInstallerDevice.ID, true);
                    GenericCmd cmdReturned = c.CmdToServer(cmdBuilderCmdQueueStatus);
                    
                    Sentence sentence = null;
                    int i = 0;
                    
                    FRVAL frvalTemp = null;
                    // Collects only the four values needed for the state check below.
                    while ((sentence = cmdReturned.ToSentence(i)) != null)
                    {
                        if (FRVAL.IsFRVAL(sentence))
                        {
                            frvalTemp = new FRVAL(sentence);
                            switch (frvalTemp.Name.ToUpper())//The FRVAL names
                            {
                                case "COMMAND":
                                    command = frvalTemp.Value;
                                    break;
                                case "STEPCURRENT":
                                    stepCurrent = frvalTemp.Value;
                                    break;
                                case "CUSTOMSTATE":
                                    customstate = frvalTemp.Value;
                                    break;
                                case "STEPDESC":
                                    stepDesc = frvalTemp.Value;
                                    break;
                            }
                        }
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get command queue status for deploy package installer device.");
                throw ex;
            }

            try
            {
                // Sends only when the device reports exactly "Executing <name>" (case-sensitive)
                // and command, step and custom state are all present; otherwise the method returns
                // without sending. For name "CopyFiles", STEPDESC "Executing CopyFiles",
                // STEPCURRENT "3" and CUSTOMSTATE "12", it sends CopyFiles, 12, 3, "Finished
                // CopyFiles" and an empty error.
                if (command != null && stepDesc != null && stepDesc.Equals("Executing " + strDeployOperationName) && stepCurrent != null && customstate != null)
                {
                    // The step must be numeric, or int.Parse throws, which is logged and rethrown
                    // below.
                    int iStep = int.Parse(stepCurrent);
                    int iPackageID = 0;
                    // The custom state is either the package ID as a plain integer or a value
                    // handed to the parser to extract the ID.
                    if (!int.TryParse(customstate, out iPackageID))
                    {
                        DeployCmdQueueCustomStateDeployPackageParser cmdQueueCustomStateParser = new DeployCmdQueueCustomStateDeployPackageParser(customstate);
                        iPackageID = cmdQueueCustomStateParser.GetDeployPackageID();
                    }
                    // Goes through the serialized sender as the device; the empty error field goes
                    // with the Finished state.
                    m_SendDeviceStateToServer(deployPackageInstallerDevice, strDeployOperationName, iPackageID, iStep, "Finished " + strDeployOperationName, "");
                }                 
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error while sending deploy package installer device state Finished " + strDeployOperationName);
                throw ex;
            }
            
        }

        /// <summary>
        /// Sends the deploy operation finished state to the deploy package installer device on command framework. Only sends if current state is of the type Executing <deployoperationName> and
        /// and the deployOperationName and iDeployPackageID corresponds with the state.
        /// </summary>
        /// <param name="strDeployOperationName">Name of the deploy operation to check state of.</param>
        /// <exception cref="WelmeRelDeployException">Thrown If unexpected error happens.</exception>
        public static void SendDeployOperationFinished(CmdQueueItemBag cmdQueueItemBag, string strDeployOperationName)
        {
            if (m_nlog.IsDebugEnabled)
                m_nlog.Debug("Enter");
            #region Parameter checking
            // Unlike the string overload, this one reads no queue status and makes no Executing
            // check. The step and package come from the bag, such as one returned by
            // GetLatestDeployPackageInstallerCmdQueueItem.
            if (cmdQueueItemBag == null)
                throw new ArgumentException("cmdQueueItemBag can not be null");
            if (string.IsNullOrEmpty(strDeployOperationName))
                throw new ArgumentException("DeployOperationName can not be null or empty.");

            #endregion


            Device deployPackageInstallerDevice = null;
            GateUser deployPackageInstallerUser = null;
            try
            {
                deployPackageInstallerUser = new GateUser();
                deployPackageInstallerUser.LoadByUsername(WelmeRel.Online.GateUser.DEPLOYPACKAGEINSTALLER_USERNAME);
                deployPackageInstallerDevice = new Device();
                deployPackageInstallerDevice.LoadByNameAndOwner("_DEPLOYPACKAGEINSTALLERDEVICE", deployPackageInstallerUser);
            }
            catch (Exception exLoadDeployInstallerDevice)
            {
                m_nlog.ErrorException(exLoadDeployInstallerDevice.GetType().ToString(), exLoadDeployInstallerDevice);
                m_nlog.Error("Error loading deploy package installer device.");
                throw exLoadDeployInstallerDevice;
            }
            int iPackageID = 0;
            // This parse runs outside the try below, so a failure from the parser propagates
            // without the send-error log lines.
            if (!int.TryParse(cmdQueueItemBag.CustomState, out iPackageID))
            {
                DeployCmdQueueCustomStateDeployPackageParser cmdQueueCustomStateParser = new DeployCmdQueueCustomStateDeployPackageParser(cmdQueueItemBag.CustomState);
                iPackageID = cmdQueueCustomStateParser.GetDeployPackageID();
            }
            try
            {
                m_nlog.Info("Sending Finished {0} to command framework.", strDeployOperationName);
                // Sends "Finished <name>" with the bag's current step and an empty error.
                m_SendDeviceStateToServer(deployPackageInstallerDevice, strDeployOperationName, iPackageID, cmdQueueItemBag.CurrentStep, "Finished " + strDeployOperationName, "");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error while sending deploy package installer device state Finished " + strDeployOperationName);
                throw ex;
            }

        }
        /// <summary>
        /// Sends the deploy operation error state to the deploy package installer device on command framework. Only sends if current state is of the type Executing <deployoperationName> and
        /// and the deployOperationName and iDeployPackageID corresponds with the state.
        /// </summary>
        /// <param name="strDeployOperationName">Name of the deploy operation to check state of.</param>
        /// <param name="strErrorMessage">The error which occured.</param>
        /// <exception cref="WelmeRelDeployException">Thrown If unexpected error happens.</exception>
        public static void SendDeployOperationError(string strDeployOperationName, string strErrorMessage)
        {
            if (m_nlog.IsDebugEnabled)
                m_nlog.Debug("Enter");

            #region Parameter checking
            if (string.IsNullOrEmpty(strDeployOperationName))
                throw new ArgumentException("DeployOperationName can not be null or empty.");
            // An error text is required because it is sent as the error field of the device state.
            if (string.IsNullOrEmpty(strErrorMessage))
                throw new ArgumentException("ErrorMessage can not be null or empty.");
            #endregion            

            Device deployPackageInstallerDevice = null;
            string command = null;
            string stepCurrent = null;
            string customstate = null;
            string stepDesc = null;
            try
            {
                GateUser deployPackageInstallerUser = new GateUser();
                deployPackageInstallerUser.LoadByUsername(WelmeRel.Online.GateUser.DEPLOYPACKAGEINSTALLER_USERNAME);
                deployPackageInstallerDevice = new Device();
                deployPackageInstallerDevice.LoadByNameAndOwner("_DEPLOYPACKAGEINSTALLERDEVICE", deployPackageInstallerUser);
            }
            catch (Exception exLoadDeployInstallerDevice)
            {
                m_nlog.ErrorException(exLoadDeployInstallerDevice.GetType().ToString(), exLoadDeployInstallerDevice);
                m_nlog.Error("Error loading deploy package installer device.");
                throw exLoadDeployInstallerDevice;
            }
            try
            {
                if (deployPackageInstallerDevice != null)
                {
                    WelmeRelClientDirect c = new WelmeRelClientDirect();
                    c.Connect(Session.CurrentSession.User as GateUser);
                    CmdQueueStatusCmdBuilder cmdBuilderCmdQueueStatus = new CmdQueueStatusCmdBuilder("device", deployPackageInstallerDevice.ID, true);
                    GenericCmd cmdReturned = c.CmdToServer(cmdBuilderCmdQueueStatus);

                    Sentence sentence = null;
                    int i = 0;

                    FRVAL frvalTemp = null;
                    // Collects the same four values as the string overload of
                    // SendDeployOperationFinished.
                    while ((sentence = cmdReturned.ToSentence(i)) != null)
                    {
                        if (FRVAL.IsFRVAL(sentence))
                        {
                            frvalTemp = new FRVAL(sentence);
                            switch (frvalTemp.Name.ToUpper())//The FRVAL names
                            {
                                case "COMMAND":
                                    command = frvalTemp.Value;
                                    break;
                                case "STEPCURRENT":
                                    stepCurrent = frvalTemp.Value;
                                    break;
                                case "CUSTOMSTATE":
                                    customstate = frvalTemp.Value;
                                    break;
                                case "STEPDESC":
                                    stepDesc = frvalTemp.Value;
                                    break;
                            }
                        }
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get command queue status for deploy package installer device.");
                throw ex;
            }

            try
            {
                // Same gate as the finish overload: without a matching "Executing <name>" state,
                // the error is not sent at all.
                if (command != null && stepDesc != null && stepDesc.Equals("Executing " + strDeployOperationName) && stepCurrent != null && customstate != null)
                {
                    int iStep = int.Parse(stepCurrent);
                    int iPackageID = 0;
                    if (!int.TryParse(customstate, out iPackageID))
                    {
                        DeployCmdQueueCustomStateDeployPackageParser cmdQueueCustomStateParser = new DeployCmdQueueCustomStateDeployPackageParser(customstate);
                        iPackageID = cmdQueueCustomStateParser.GetDeployPackageID();
                    }
                    // For "CopyFiles" and "Disk full" the sent fields are CopyFiles, the package
                    // ID, the step, "Failed to execute CopyFiles" and "Disk full".
                    m_SendDeviceStateToServer(deployPackageInstallerDevice, strDeployOperationName, iPackageID, iStep, "Failed to execute " + strDeployOperationName, strErrorMessage);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error while sending deploy package installer device state Finished " + strDeployOperationName);
                throw ex;
            }
        }
        /// <summary>
        /// Sends the deploy operation error state to the deploy package installer device on command framework. Only sends if current state is of the type Executing <deployoperationName> and
        /// and the deployOperationName and iDeployPackageID corresponds with the state.
        /// </summary>
        /// <param name="strDeployOperationName">Name of the deploy operation to check state of.</param>
        /// <param name="strErrorMessage">The error which occured.</param>
        /// <exception cref="WelmeRelDeployException">Thrown If unexpected error happens.</exception>
        public static void SendDeployOperationError(CmdQueueItemBag cmdQueueItemBag, string strDeployOperationName, string strErrorMessage)
        {
            if (m_nlog.IsDebugEnabled)
                m_nlog.Debug("Enter");

            #region Parameter checking
            if (cmdQueueItemBag == null)
                throw new ArgumentException("cmdQueueItemBag can not be null");
            if (string.IsNullOrEmpty(strDeployOperationName))
                throw new ArgumentException("DeployOperationName can not be null or empty.");
            if (string.IsNullOrEmpty(strErrorMessage))
                throw new ArgumentException("ErrorMessage can not be null or empty.");
            #endregion            

            Device deployPackageInstallerDevice = null;
            GateUser deployPackageInstallerUser = null;
            try
            {
                deployPackageInstallerUser = new GateUser();
                deployPackageInstallerUser.LoadByUsername(WelmeRel.Online.GateUser.DEPLOYPACKAGEINSTALLER_USERNAME);
                deployPackageInstallerDevice = new Device();
                deployPackageInstallerDevice.LoadByNameAndOwner("_DEPLOYPACKAGEINSTALLERDEVICE", deployPackageInstallerUser);
            }
            catch (Exception exLoadDeployInstallerDevice)
            {
                m_nlog.ErrorException(exLoadDeployInstallerDevice.GetType().ToString(), exLoadDeployInstallerDevice);
                m_nlog.Error("Error loading deploy package installer device.");
                throw exLoadDeployInstallerDevice;
            }
            try
            {
                // The package ID comes from the bag's custom state, as a plain integer or parsed,
                // and the step comes from CurrentStep; no Executing check is made.
                int iPackageID = 0;
                if (!int.TryParse(cmdQueueItemBag.CustomState, out iPackageID))
                {
                    DeployCmdQueueCustomStateDeployPackageParser cmdQueueCustomStateParser = new DeployCmdQueueCustomStateDeployPackageParser(cmdQueueItemBag.CustomState);
                    iPackageID = cmdQueueCustomStateParser.GetDeployPackageID();
                }
                m_SendDeviceStateToServer(deployPackageInstallerDevice, strDeployOperationName, iPackageID, cmdQueueItemBag.CurrentStep, "Failed to execute " + strDeployOperationName, strErrorMessage);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error while sending deploy package installer device state Finished " + strDeployOperationName);
                throw ex;
            }
        }

        #region Privates

        /// <summary>
        /// Runs on a pool thread with the array built in ExecuteAsync. Every exception ends up
        /// logged or swallowed here, because an unhandled exception on a pool thread ends the
        /// process.
        /// </summary>
        private void m_DoExecuteDeployOperationAsync(object state)
        {
            try
            {
                int iDeployPackageID = 0;
                int iStep = 0;
                DeployOperation deployOperation = null;
                List<DeployOperationParameter> lstDeployOperationParameter = null;

                string stepDesc = "";
                // Records that raising the completed event has been attempted. The
                // ConnectionException handler then does not raise it a second time when the
                // failure comes from ending the round trip.
                bool bCompletedRaised = false;

                object[] operationParams = state as object[];
                // A state of any other shape throws here. The outer bare catch swallows it after
                // the log line, so no event is raised.
                if (operationParams != null && operationParams.Length == 4)
                {
                    iDeployPackageID = (int)operationParams[0];
                    iStep = (int)operationParams[1];
                    deployOperation = (DeployOperation)operationParams[2];
                    lstDeployOperationParameter = (List<DeployOperationParameter>)operationParams[3];
                }
                else
                {
                    m_nlog.Error("Async operation did not get state.");
                    throw new ArgumentException("state paramter can not be null and must be object array of length 4.");
                }

                try
                {
                    // Pool threads have no database context, so a Local round trip is started
                    // here and ended in the inner finally; failure to reserve one is caught below.
                    DAOFactory.StartRoundTrip(DAOFactory.PoolID.Local);
                    try
                    {
                        DAOFactory.BlockRoundTrip = false;
                        SystemUser su = new SystemUser();
                        AuthenticationManager am = new AuthenticationManager();
                        // Creates a session for a system user on this thread;
                        // Session.EndSessionRoundTrip in the inner finally ends it together with
                        // the database round trip.
                        am.CreateSession(su, "void");
                        // Default state text if execution throws. With the error set, the
                        // completed handler sends this text together with the exception message.
                        stepDesc = "Executing " + deployOperation.Name;

                        // Operations that stop the NMEA service get a one-second pause before they
                        // run.
                        if (deployOperation.StopsNMEAService)
                        {                            
                            Thread.Sleep(1000);
                        }

                        // The parameter list goes through unchanged, including the DeployPackageID
                        // and StepIndex entries.
                        deployOperation.Execute(lstDeployOperationParameter);

                        // Only operations marked finished-when-executed switch to "Finished
                        // <name>". Others keep "Executing <name>", and the completed handler then
                        // sends nothing unless an error occurred.
                        if (deployOperation.FinishedWhenExecuted)
                            stepDesc = "Finished " + deployOperation.Name;                         
                    }
                    catch (Exception exExecute)
                    {
                        // The failure is recorded in Error and not rethrown, so the finally still
                        // raises the event with the exception in its args.
                        m_LogSetErrorAndState("Error when executing async deploy package ID " + iDeployPackageID + " deploy operation " + deployOperation.Name, exExecute);
                    }

                    finally
                    {
                        // ALWAYS sent when operation finished
                        try
                        {
                            // Set before raising, so even a throwing subscriber counts as raised.
                            bCompletedRaised = true;
                            // The args carry the current Error, the package ID and step from the
                            // state array, and the same stepDesc for both of the last two
                            // arguments.
                            if (DeployOperationCompleted != null)
                                DeployOperationCompleted(this, new DeployOperationCompletedEventArgs(m_exError,
                                    false,
                                    deployOperation.Name,
                                    deployOperation.FinishedWhenExecuted,
                                    iStep,
                                    iDeployPackageID,
                                    stepDesc,
                                    stepDesc));

                        }
                        catch (Exception ex)
                        {
                            // A throwing subscriber replaces Error; the event is not raised again.
                            m_LogSetErrorAndState("Error raising DeployOperationCompleted event async for deploy package ID " + iDeployPackageID + " deploy operation " +deployOperation.Name, ex);
                        }
                        finally
                        {
                            // Runs whether or not raising succeeded. An exception from ending the
                            // round trip reaches the catches below or the outer bare catch.
                            Session.EndSessionRoundTrip();
                            DAOFactory.EndRoundTrip("Deploy");
                        }
                    }
                }
                catch (ConnectionException connexc)
                {
                    // Reached when StartRoundTrip cannot reserve a connection, before the inner
                    // try, so the event has not been raised yet and is raised here with the error.
                    m_nlog.ErrorException(connexc.GetType().ToString(), connexc);
                    m_nlog.Error("Error when reserving a database connection for thread: {0}", connexc);
                    m_LogSetErrorAndState("Error when reserving a database connection for deploy package ID " + iDeployPackageID + " deploy operation " + deployOperation.Name, connexc);
                    if (!bCompletedRaised && DeployOperationCompleted != null)
                        DeployOperationCompleted(this, new DeployOperationCompletedEventArgs(m_exError, false, deployOperation.Name, deployOperation.FinishedWhenExecuted, iStep, iDeployPackageID, stepDesc, stepDesc));
                }
                catch (Privitix.Threading.LockTimeoutException lte)
                {
                    // A lock timeout is only logged; Error is not set and the event is not raised
                    // from this branch.
                    m_nlog.ErrorException(lte.GetType().ToString(), lte);
                    m_nlog.Error("Error when reserving a database connection for thread: {0}", lte);
                }
            }
            catch
            {
                //Just to make sure no unhanled exceptions is going to happen here, can be a problem with ending the round trip which throw exception
                //in sertain cirsumstances
            }
        }
        /// <summary>
        /// Handles the executer's own completed event under the shared lock. It pushes e.State to
        /// the server only when the run failed or the operation finishes when executed. A device
        /// load failure is logged and the send skipped, and send failures are recorded in Error,
        /// never thrown.
        /// </summary>
        private void m_DeployOperationExecuter_DeployOperationCompleted(object sender, DeployOperationCompletedEventArgs e)
        {
            try
            {
                try
                {
                    using (TimedLock.Lock(m_sLock, "Multiple threads handling completed deploy operation"))
                    {
                        if (m_exError != null || e.FinishedWhenExecuted)
                        {
                            Device deployPackageInstallerDevice = null;
                            try
                            {
                                GateUser deployPackageInstallerUser = new GateUser();
                                deployPackageInstallerUser.LoadByUsername(WelmeRel.Online.GateUser.DEPLOYPACKAGEINSTALLER_USERNAME);
                                deployPackageInstallerDevice = new Device();
                                deployPackageInstallerDevice.LoadByNameAndOwner("_DEPLOYPACKAGEINSTALLERDEVICE", deployPackageInstallerUser);
                            }
                            catch (Exception exLoadDeployInstallerDevice)
                            {
                                string strError = m_CreateExceptionMessage(exLoadDeployInstallerDevice);
                                m_nlog.Error(strError);
                            }

                            string strExMessage = "";
                            // The error text is read from the field, not from the args, and an
                            // Error without a message sends an empty error field.
                            if (m_exError != null && m_exError.Message != null)
                                strExMessage = m_exError.Message;

                            // For example, a failed CopyFiles run for package 12, step 3 sends
                            // CopyFiles, 12, 3, "Executing CopyFiles" and the exception message.
                            if (deployPackageInstallerDevice != null)
                                m_SendDeviceStateToServer(deployPackageInstallerDevice, e.DeployOperationName, e.DeployPackageID, e.Step, e.State, strExMessage);
                        }
                    }
                }
                catch (Exception exSendDeviceState)
                {
                    // Recording here also changes what Error reports to callers after the run.
                    m_LogSetErrorAndState("Error when sending device installer state to server for deploy package ID " + e.DeployPackageID + " deploy operation " + e.DeployOperationName, exSendDeviceState);
                }
            }
            catch
            {
                //Just to make sure no unhanled exceptions is going to happen here
            }
        }

        /// <summary>
        /// Joins the message and the inner exception's message. For "Timeout" with inner "Socket
        /// closed" it returns "Timeout. InnerException: Socket closed.", and for null it returns an
        /// empty string. Deeper inner exceptions are not included.
        /// </summary>
        private string m_CreateExceptionMessage(Exception ex)
        {
            string strMessage = "";
            if(ex != null)
            {
                if (ex.Message != null)
                    strMessage += ex.Message + ".";
                if (ex.InnerException != null && ex.InnerException.Message != null)
                    strMessage += " InnerException: " + ex.InnerException.Message + ".";
            }
            return strMessage;
        }
        /// <summary>
        /// Logs the explanation with the exception text and stores the exception as Error; a later
        /// call overwrites an earlier one.
        /// </summary>
        private void m_LogSetErrorAndState(string strExplanation, Exception ex)
        {
            string strExceptionMessage = m_CreateExceptionMessage(ex);
            m_nlog.Error(strExplanation + ". Exception message: " + strExceptionMessage);            
            m_exError = ex;
        }      
        /// <summary>
        /// Send the code and state to the server so its stored in the device state. 
        /// </summary>
        /// <param name="device">The deploy package installer device</param>
        /// <param name="strDeployOperationName">Code (Name of the deploy operation currently being performed)</param>
        /// <param name="iDeployPackageID">Database ID of deploy package operation is executed for</param>
        /// <param name="iStep">Step index of the deploy operation</param>
        /// <param name="strState">State (A message describing what the system is doing)</param>
        /// <param name="strErrorMessage">Error message, can be null</param>
        /// <exception cref="WelmeRelDeployException">Thrown If unexpected error happens</exception>
        private static void m_SendDeviceStateToServer(Device device, string strDeployOperationName, int iDeployPackageID, int iStep, string strState, string strErrorMessage)
        {
            try
            {
                if(m_nlog.IsDebugEnabled)
                      m_nlog.Debug("Enter");
                // Waits for the static event before checking parameters, inside the try, so the
                // finally's Set releases the next sender even when validation throws. A call from
                // the completed handler waits here while still holding the shared lock.
                m_sDeviceDataSentToServer.WaitOne();
                #region Checking parameters
                if (string.IsNullOrEmpty(strDeployOperationName))
                    throw new ArgumentException("Deploy operation name can not be null or empty");
                // A null state or error becomes an empty field, so the sentence always carries all
                // five fields.
                if (strState == null)
                    strState = "";
                if (strErrorMessage == null)
                    strErrorMessage = "";
                #endregion

                WelmeRelClientDirect c = new WelmeRelClientDirect();
                // Connects as the installer device itself, so the server stores the row as that
                // device's state.
                c.Connect(device);
                Privitix.Nmea.SentenceBuilder sentence = new Privitix.Nmea.SentenceBuilder();
                // Field order is operation name, package ID, step, state text and error text; for
                // example CopyFiles, 12, 3, "Finished CopyFiles" and an empty error.
                sentence.SetCommand("$FRROW");
                sentence.SetField(1, strDeployOperationName);
                sentence.SetField(2, iDeployPackageID);
                sentence.SetField(3, iStep);
                sentence.SetField(4, strState);
                sentence.SetField(5, strErrorMessage);
                m_nlog.Info("Direct session data to server: {0}", sentence);
                // The sentence goes out as raw bytes over the direct connection; nothing is read
                // back.
                c.SendData(sentence.ToByteArray());
            }
            finally
            {
                // Set in the finally so a failed connect or send never leaves the event
                // unsignaled, which would block every later send.
                m_sDeviceDataSentToServer.Set();
                if(m_nlog.IsDebugEnabled)
                   m_nlog.Debug("Exit");
            }
        }
        #endregion
    }
}
