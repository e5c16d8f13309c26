/*
 * Runs a multi-step deployment as an outgoing system command. Commit builds the full step list
 * from the subclass, saves it as an XML file named after the command ID, and starts step 1. Each
 * device answer passed to PendingCommit reloads that file, may splice in replacement steps, checks
 * the answer, and then either starts the next step or finishes the run. Step indices are 1-based
 * across all packages: the acknowledged index plus one is the next step, and an index equal to
 * TotalStepCount ends the run. A database access block is switched on in Begin and switched off on
 * rollback or completion, and begin and completion are published as object events that share one
 * GUID carried in the command's custom state.
 */
using Privitix.IO;
using System;
using System.IO;
using System.Configuration;
using System.Collections.Generic;

using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.ObjectEvent;
using WelmeRel.Deploy.Operation;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;

using NLog;

namespace WelmeRel.Deploy.Command
{
    /// <summary>
    /// Base class for execute deploy operations commands.
    /// </summary>
    public abstract class ExecuteDeployOperationsCmdBase :
        OutgoingSystemCmd
    {
        // Logger for use in this class
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Package ID the command is deploying. It stays 0 until DoProcessSentence sees a FRVAL
        /// named DeployPackageID, and a value of 0 or less makes Commit fall back to the stored
        /// package name.
        /// </summary>
        private int m_iCurrentCommandDeployPackageID = 0;
        /// <summary>
        /// Package name used only when the package ID is not positive. It is set only through
        /// SetCurrentCommandDeployPackageName, so it stays null unless a subclass or caller sets
        /// it.
        /// </summary>
        private string m_strCurrentCommandDeployPackageName;
        /// <summary>
        /// Holds the 1-based step index PendingCommit is about to execute. It is written and read
        /// back through the virtual accessors, so an override can redirect it.
        /// </summary>
        private int m_iNextCommandStepIndex;

        /// <summary>
        /// This and the next four fields mirror fields 3, 2, 1, 4 and 5 of the latest device
        /// answer. PendingCommit overwrites all of them on every call before anything is checked.
        /// </summary>
        private int m_iCurrentInstallerDeviceStepIndex = 0;
        private int m_iCurrentDeviceInstallerDeployPackageID = 0;
        private string m_strCurrentDeviceInstallerDeployOperation = "";
        private string m_strCurrentDeviceInstallerState = "";
        private string m_strCurrentDeviceInstallerError = "";

        /// <summary>
        /// Full step list for every package in the run. Commit builds it in memory and writes it to
        /// the per-command XML file, and PendingCommit replaces it with what it reads back from
        /// that file, so the file carries the steps between calls.
        /// </summary>
        private DeploySteps m_deploySteps = null;

        /// <summary>
        /// Creates deploy package deploy steps.
        /// </summary>
        /// <returns>List containing package deploy steps.</returns>
        protected abstract List<DeployPackageDeploySteps> CreateDeployPackagesDeploySteps();

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExecuteDeployOperationsCmdBase()
        {
        }
        
        /// <summary>
        /// Begin command execution.
        /// </summary>
        public override void Begin()
        {
            // Make sure current Identity has access to the method.
            AssertApplicationPrivileges("_SiteAdminUILogin");

            // Logged before the flag check, so the message appears even for subclasses whose
            // RequireBlockEnabled is false.
            m_nlog.Info("Enabling database access block.");

            // This class clears the block in three places: Rollback, the end of Commit when
            // StepCurrent equals StepMax, and PendingCommit when the last step is acknowledged.
            if (RequireBlockEnabled) DAOFactory.BlockEnabled = true; 
        }

        /// <summary>
        /// Called when a transaction is rolled back.
        /// </summary>
        public override void Rollback()
        {
            // Mirrors Begin: the same RequireBlockEnabled check decides whether the block is
            // touched, so a subclass returning false never sets or clears it.
            m_nlog.Info("Disabling database access block.");

            if (RequireBlockEnabled) DAOFactory.BlockEnabled = false;
        }

        /// <summary>
        /// Returns true if the Command requires database access block to be enabled while deploy package is installed.
        /// Return from overriden value in base class for Commands that don't require block.
        /// </summary>
        protected virtual bool RequireBlockEnabled
        {
            // Begin, Rollback, Commit and PendingCommit all read this property. An override must
            // return the same value for the whole life of the command, or the block can be set
            // without being cleared.
            get { return true; }
        }

        /// <summary>
        /// Called when a internal (FRLOG) message or outgoing (SENTENCE) message is to be
        /// processed. 
        /// </summary>
        /// <param name="sentence">Internal or Outgoing message.</param>
        protected override void DoProcessSentence(Sentence sentence)
        {
            // Only FRVAL sentences are examined; every other kind of sentence is ignored.
            if (FRVAL.IsFRVAL(sentence))
            {
                // Any failure here is logged and swallowed, leaving the previous package ID in
                // place. This includes a malformed FRVAL and a value Int32.Parse rejects, such as
                // non-numeric text or a number beyond the Int32 range.
                try
                {
                    // The sentence was a FRVAL, parse it into the class.
                    FRVAL frval = new FRVAL(sentence);

                    // Other FRVAL names are ignored, and a later DeployPackageID overwrites an
                    // earlier one.
                    if (frval.IsName("DeployPackageID"))
                        SetCurrentCommandDeployPackageID(Int32.Parse(frval.Value));
                }
                catch (Exception ex)
                {
                    // The null check keeps the log formatter from receiving a null argument.
                    m_nlog.Error("Could not parse FRVAL from sentence. Error message: {0}",
                        ex.Message == null ? "" : ex.Message);
                }
            }
        }
        
        /// <summary>
        /// Commits the command. This usually means that a database transaction is committed
        /// and that the transaction is not to be rolled back.
        /// </summary>
        public override void Commit()
        {
            // Get deploy package ID.
            int iDeployPackageID = GetCurrentCommandDeployPackageID();

            // Get deploy steps.
            List<DeployPackageDeploySteps> lstDeployPackageDeploySteps = this.CreateDeployPackagesDeploySteps();

            // An empty list passes this check; it is rejected later by the step-count check,
            // before any step is executed.
            if (lstDeployPackageDeploySteps == null)
            {
                string strErrorDesc =
                    String.Format("lstDeployPackageDeploySteps was null for deploy package ID {0} command ID {1}",
                    iDeployPackageID, ID);
                m_nlog.Error(strErrorDesc);
                // Thrown before the XML file is written, so no steps file exists for this command
                // yet.
                throw new WelmeRelDeployException(strErrorDesc);
            }

            // Create a DeploySteps object to hold all deployment steps.
            this.m_deploySteps = new DeploySteps();
            // The command ID and name are saved into the XML along with the steps.
            this.m_deploySteps.CommandID = ID;
            this.m_deploySteps.CommandName = this.Name;
            // Commit treats step 1 as the first step of the first package, so the order returned
            // by the subclass decides which step runs first.
            this.m_deploySteps.DeployPackagesDeploySteps.AddRange(lstDeployPackageDeploySteps);

            // Only IOException is caught and rethrown as a deploy exception; any other exception
            // from the writer propagates unchanged.
            try
            {
                // Write the deploy steps so that the deploy operation local command can find it.
                string strCommandDeploySteps = GetCommandDeployStepsFilePath();

                // Write this DeployPackageDeploySteps to XML so that local commands can read
                // the deployment steps. 
                ExportableXmlWriter xmlWriter = new ExportableXmlWriter(strCommandDeploySteps);
                // The file must exist before step 1 runs, because PendingCommit rebuilds the step
                // list from it on every device answer and throws if it is missing.
                xmlWriter.WriteXML(m_deploySteps);
            }
            catch (System.IO.IOException e)
            {
                string strErrorDesc =
                    String.Format("Could not write deploy steps to XML for deploy package ID {0} command ID {1}",
                    iDeployPackageID, ID);
                // The original IOException is kept only in the log; the thrown exception carries
                // just the description.
                m_nlog.ErrorException(strErrorDesc, e);
                throw new WelmeRelDeployException(strErrorDesc);
            }
            
            // The description defaults to the command name and switches to the deploy action when
            // GetDeployAction returns non-null. For example, a subclass returning "Install" gives
            // "Executing Install".
            string strDescription = "Executing " + Name;

            string strDeployAction = GetDeployAction();

            if (strDeployAction != null)
                strDescription = "Executing " + strDeployAction;

            // One GUID ties together the begin event, the custom state and the completion event;
            // PendingCommit recovers it from the custom state.
            Guid userActionGuid = Guid.NewGuid();

            // Raised with step 1 of 1 and an empty custom state, because the custom state string
            // does not exist yet. The event is published only if m_getDeployPackageBag resolves a
            // package bag for step 1.
            m_SignalBeginUserAction(userActionGuid, 1, 1, strDescription, "");

            // A positive package ID is resolved through the manager; otherwise the name stored
            // through SetCurrentCommandDeployPackageName is used, which may itself be null.
            string strDeployPackageName = null;

            // Probe for the deploy package name that is used by the end user.
            if (iDeployPackageID > 0)
            {
                DeployPackageManager deployPackageManager = new DeployPackageManager();

                // The lookup passes false as the second argument, unlike the lookup in
                // AddDeployPackageDeploySteps, which passes true.
                DeployPackageBag deployPackage =
                    deployPackageManager.GetDeployPackage(iDeployPackageID, false);

                // A null result leaves the name null, so the custom state then carries no name.
                if (deployPackage != null)
                    strDeployPackageName = deployPackage.Name;
            }
            else
                strDeployPackageName = GetCurrentCommandDeployPackageName();

            // Built from the package ID, the optional name and the user action GUID. The resulting
            // string is the custom state passed to every later UpdateProgress call in this method.
            string strCustomInfoString;

            //Add tag, deployPackageID, UserActionGuid
            DeployCmdQueueCustomStateDeployPackageParser customParser = 
                new DeployCmdQueueCustomStateDeployPackageParser();
            customParser.SetDeployPackageID(iDeployPackageID);

            // The name is added only when known, so whatever reads this state has to handle its
            // absence.
            if (strDeployPackageName != null)
                customParser.SetDeployPackageName(strDeployPackageName);

            // Stored as text; PendingCommit turns it back into a Guid with the Guid constructor.
            customParser.SetUserActionGuid(userActionGuid.ToString());
                        
            strCustomInfoString = customParser.ToString();

            // Progress is first reported as 0 of 1, before the step list is used, and then as 1 of
            // TotalStepCount once the first step is chosen.
            UpdateProgress(0, 1, strDescription, strCustomInfoString);

            // The executer is created here but used only inside the branch that starts step 1.
            DeployOperationExecuter deployOperationExecuter = new DeployOperationExecuter();

            // Begin executing the step at index 0.
            if (m_deploySteps != null && m_deploySteps.DeployPackagesDeploySteps.Count > 0)
            {
                // A new list is used for each step. The step's own parameters go in first, and
                // AddRequiredParameters appends the defaults that are not already present.
                List<DeployOperationParameter> lstParameters = new List<DeployOperationParameter>();

                // The count check covers packages only. The first package must itself hold at
                // least one step, or indexing DeploySteps[0] throws ArgumentOutOfRangeException.
                DeployStepBag deployStepBag = m_deploySteps.DeployPackagesDeploySteps[0].DeploySteps[0];

                strDescription = "Executing " + deployStepBag.Name;

                // TotalStepCount is the step count of the whole run, which PendingCommit also
                // compares against the acknowledged index, so this reports step 1 of the whole
                // run.
                UpdateProgress(1, this.m_deploySteps.TotalStepCount, strDescription, strCustomInfoString);

                // The step index is logged as a literal 1, matching the StepIndex parameter added
                // next.
                m_nlog.Info("Executing deploy package ID {0} step index {1} step name {2}",
                    iDeployPackageID, 1, deployStepBag.Name);

                // Step indices are 1-based, so the first step is passed as StepIndex "1".
                // PendingCommit expects the device to report this index back in field 3 of its
                // answer.
                AddRequiredParameters(deployStepBag, 1, lstParameters);

                // Reads the same first step that deployStepBag holds and converts it into an
                // executable operation.
                DeployOperation deployOperation = m_deploySteps.DeployPackagesDeploySteps[0].DeploySteps[0].ToDeployOperation();

                // Commit continues without a result from this call; the step's outcome is judged
                // in PendingCommit from the device's answer.
                deployOperationExecuter.ExecuteAsync(deployOperation, lstParameters);
            }
            else
            {
                // Reached when the subclass returned an empty list. By this point the step file
                // has already been written and the begin event already raised.
                string strErrorDesc = "Deploy steps were null or empty.";
                m_nlog.Error(strErrorDesc);
                // The message is the language key, then the separator, then the description, the
                // same layout used for the other predefined-key exceptions in this class.
                throw new WelmeRelDeployException(
                    WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_NO_DEPLOY_STEPS_FOUND +
                    WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strErrorDesc);
            }

            // StepCurrent and StepMax belong to the base command. When they are already equal
            // here, Commit signals completion itself and releases the block instead of leaving
            // that to PendingCommit.
            if (StepCurrent == StepMax)
            {
                // Appends the action after a colon and two spaces, so "Executing X" becomes
                // "Executing X:  Install" for an action of "Install".
                if (strDeployAction != null)
                    strDescription = strDescription + ":  " + strDeployAction;

                // Passes the full custom state string, unlike the begin event, which received an
                // empty one.
                m_SignalCompletedUserAction(userActionGuid, StepCurrent, StepMax, strDescription, strCustomInfoString);

                if (RequireBlockEnabled) DAOFactory.BlockEnabled = false;
            }

            // The base Commit runs last, after the steps file is written and step 1 is started, so
            // any exception above prevents it from running.
            base.Commit();
        }

        /// <summary>
        /// Handles an answer from the installer device and executes the next deploy step.
        /// </summary>
        /// <param name="oDeviceData">Answer from device.</param>
        /// <param name="strCustomState">Custom state saved in the underlying command queue entry.</param>
        /// <returns>True if the execution is finished, false if the execution is pending.</returns>
        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            // Stays false on every path except the final-step branch; every error path throws
            // instead of returning.
            bool bIsExecutionFinished = false;

            Sentence sentence = oDeviceData as Sentence;

            m_nlog.Info("{0}", sentence);

            // All five fields are parsed before the FRROW and field-count check below. A
            // non-numeric index or package ID therefore raises FormatException from Int32.Parse,
            // not the unknown-data exception.
            int iAckedStepIndex = Int32.Parse(sentence.GetField(3));
            // Stored through the virtual setters and read back through the getters below, so
            // overrides see the same values PendingCommit uses.
            SetCurrentInstallerDeviceStepIndex(iAckedStepIndex);
            SetCurrentInstallerDeviceDeployPackageID(Int32.Parse(sentence.GetField(2)));
            SetCurrentInstallerDeviceDeployOperation(sentence.GetField(1));
            SetCurrentInstallerDeviceState(sentence.GetField(4));
            SetCurrentInstallerDeviceError(sentence.GetField(5));

            // The xml file is serialized on command
            // server when the command is started and then
            // read by it's local command.
            bool bDeployStepsNeedsSerialization = false;

            // Whether the file exists is recorded before reading. If it is missing, the default
            // CreateCommandDeployStepsFromFile returns null and the method throws, so this flag
            // matters only when an override supplies steps without the file.
            string strCommandDeploySteps = GetCommandDeployStepsFilePath();
            if (!File.Exists(strCommandDeploySteps))
                bDeployStepsNeedsSerialization = true;

            // Deserialize the DeploySteps.
            m_deploySteps = CreateCommandDeployStepsFromFile();

            // Null means no step list could be rebuilt, because either the file is gone or an
            // override returned nothing.
            if (m_deploySteps == null)
            {
                m_nlog.Error("No deploy steps was created for command ID {0}.", this.ID);
                throw new WelmeRelDeployException(
                    String.Format("No deploy steps was created for command ID {0}.", this.ID));
            }

            // Maps the global acknowledged index to the package group that contains it.
            DeployPackageDeploySteps deployPackageDeploySteps =
                m_deploySteps.GetDeployPackageDeployStepsByStepIndex(iAckedStepIndex);

            // Null means no package group owns the acknowledged index.
            if (deployPackageDeploySteps == null)
            {
                string strErrorDesc =
                    String.Format("Could not get deploy steps for deploy package ID {0} ACK:ed " +
                    "step index {1} command ID {2}",
                    iAckedStepIndex, iAckedStepIndex, this.ID);
                m_nlog.Error(strErrorDesc);
                throw new WelmeRelDeployException(strErrorDesc);
            }

            // Converts the global index into a position within that package's own step list. The
            // replacement hook and the replacement call both work in this package-relative
            // numbering.
            int iDeployPackageRelativeStepIndex =
                m_deploySteps.GetDeployPackageRelativeStepIndexByStepIndex(iAckedStepIndex);

            // The hook receives a clone instead of the group held in m_deploySteps. The default
            // implementation returns null, which means no replacement.
            List<DeployStepBag> lstDeployStepBags =
                GetReplacementDeployPackageDeployStepsAfterStepIndex(
                deployPackageDeploySteps.Clone(), iDeployPackageRelativeStepIndex);

            // A null list keeps the stored steps as they are.
            if (lstDeployStepBags != null)
            {
                // A replacement changes the step list, so the file must be rewritten for the next
                // call to see it.
                bDeployStepsNeedsSerialization = true;

                // A positive package ID identifies the group; otherwise it is matched by name and
                // namespace.
                if (deployPackageDeploySteps.DeployPackageID > 0)
                {
                    m_deploySteps.ReplaceDeployPackageDeployStepsAfterIndex(
                        deployPackageDeploySteps.DeployPackageID,
                        iDeployPackageRelativeStepIndex, lstDeployStepBags);
                }
                else
                {
                    m_deploySteps.ReplaceDeployPackageDeployStepsAfterIndex(
                        deployPackageDeploySteps.DeployPackageName,
                        deployPackageDeploySteps.DeployPackageNamespace,
                        iDeployPackageRelativeStepIndex, lstDeployStepBags);
                }
            }

            // The device's package ID is captured here but is compared with the command's ID only
            // for FRROW answers below.
            int iDeviceAckedDeployPackageID = GetCurrentInstallerDeviceDeployPackageID();

            // The command's ID comes from its own state, set by the FRVAL sentence or an override,
            // not from the device.
            int iCommandDeployPackageID = GetCurrentCommandDeployPackageID();

            // Check if the deploy steps has been replaced with a deploy package that
            // has a different deploy package ID than the one the command has in custom state.
            if (deployPackageDeploySteps.DeployPackageID != iCommandDeployPackageID)
            {
                // The group's ID is about to be overwritten with the command's ID, so the change
                // must be written to the file.
                bDeployStepsNeedsSerialization = true;
            }

            // Forces the acknowledged group to carry the command's package ID, whatever ID it had
            // before.
            deployPackageDeploySteps.DeployPackageID = iCommandDeployPackageID;

            // State, error and step index are read once here and reused in both the failure branch
            // and the progress branch.
            string strCurrentInstallerDeviceState = GetCurrentInstallerDeviceState();

            string strCurrentInstallerDeviceError = GetCurrentInstallerDeviceError();

            int iCurrentInstallerDeviceStepIndex = GetCurrentInstallerDeviceStepIndex();

            // The file is rewritten when it was missing, a replacement was applied or the group's
            // ID changed; otherwise the existing file already matches.
            if (bDeployStepsNeedsSerialization)
            {
                try
                {
                    // Write the deploy steps so that the deploy operation local command can find it.
                    ExportableXmlWriter xmlWriter = new ExportableXmlWriter(strCommandDeploySteps);
                    // Write this DeployPackageDeploySteps to XML so that local commands can read
                    // the deployment steps. 
                    xmlWriter.WriteXML(m_deploySteps);
                }
                catch (System.IO.IOException e)
                {
                    string strErrorDesc =
                        String.Format("Could not write deploy steps to XML for deploy package ID {0} command ID {1}",
                        iCommandDeployPackageID, ID);
                    // Logs the exception type together with the exception, then the description
                    // separately; only the description reaches the thrown exception.
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                    m_nlog.Error(strErrorDesc);
                    throw new WelmeRelDeployException(strErrorDesc);
                }
            }

            // The Installer.DeployCommand OutFRROW() sends 6 fields
            // the first one in the sentence is not represented by the GetField() index.
            if (FRROW.IsFRROW(sentence) && sentence.FieldCount == 6)
            {
                // If the package ID the device reported differs from the command's ID, the run is
                // aborted before the state is examined.
                if (iDeviceAckedDeployPackageID != iCommandDeployPackageID)
                {
                    // Deploy package ID out of snyc.
                    string strErrorDesc =
                        String.Format("Deploy package ID out of sync. Command deploy package ID:{0}, Device deploy package ID: {1}",
                        iCommandDeployPackageID, iDeviceAckedDeployPackageID);
                    // Logged, then thrown with the out-of-sync language key in front of the
                    // description.
                    m_nlog.Error(strErrorDesc);
                    throw new WelmeRelDeployException(
                        WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_OUT_OF_SYNC +
                        WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strErrorDesc);
                }

                // Any state that does not begin with "Finished" is a failure; the prefix test also
                // accepts longer states that start with that word.
                if (!strCurrentInstallerDeviceState.StartsWith("Finished"))
                {
                    // The exception text starts as the raw state, is replaced by the device error
                    // when that is non-empty, and is finally prefixed by the deploy action. For
                    // example, state "Failed", error "DiskFull" and action "Install" give
                    // "Install_DiskFull".
                    string strInstallerDeviceError = strCurrentInstallerDeviceState;
                    string strCurrentInstallerDeviceDeployOperation = this.GetCurrentInstallerDeviceDeployOperation();

                    // Logs the operation, package, step and state whether or not the device sent
                    // an error text.
                    m_nlog.Error("Deploy package installer device operation " + strCurrentInstallerDeviceDeployOperation + " state for " +
                        "deploy package ID {0} was not Finished. Step: {1}. State: {2}.",
                        iDeviceAckedDeployPackageID, iCurrentInstallerDeviceStepIndex, strCurrentInstallerDeviceState);

                    // Both branches only log; which text ends up in the exception is decided by
                    // the assignment inside this branch.
                    if (!String.IsNullOrEmpty(strCurrentInstallerDeviceError))
                    {
                        strInstallerDeviceError = strCurrentInstallerDeviceError;

                        string strErrorDesc = String.Format("There was a deploy package installer device error {0} for " +
                            "deploy package ID:{1} step: {2}",
                            strCurrentInstallerDeviceError, GetCurrentCommandDeployPackageID(), iCurrentInstallerDeviceStepIndex);

                        m_nlog.Error(strErrorDesc);
                    }
                    else
                    {
                        // No error was set by installer device but the state was not Finished.
                        string strErrorDesc = String.Format("The deploy package installer device state was not " +
                            "Finished but there was no installer error set. Installer state: {0} for " +
                            "deploy package ID:{1} step: {2}",
                            strCurrentInstallerDeviceState, iCommandDeployPackageID, iCurrentInstallerDeviceStepIndex);
                        m_nlog.Error(strErrorDesc);
                    }

                    // The deploy action prefix is added only when a subclass overrides
                    // GetDeployAction to return non-null.
                    string strDeployActionName = GetDeployAction();
                    if (strDeployActionName != null)
                        strInstallerDeviceError = strDeployActionName + "_" + strInstallerDeviceError;

                    // Failures reported by the device raise InstallerDeviceException instead of
                    // WelmeRelDeployException, and no language key is put in front of the text.
                    throw new InstallerDeviceException(strInstallerDeviceError);
                }

                // Is deployment done?
                if (iCurrentInstallerDeviceStepIndex == m_deploySteps.TotalStepCount)
                {
                    // The run is finished when the acknowledged index equals TotalStepCount. With
                    // 5 steps, acknowledging step 5 ends the run, while acknowledging step 3 leads
                    // to step 4 below.
                    bIsExecutionFinished = true;

                    // Deployment done.
                    // Update custom state
                    string strDescription = "Finished " + Name;

                    // The finished description appends the action after one colon and one space,
                    // for example "Finished X: Install".
                    string strDeployAction = GetDeployAction();

                    if (strDeployAction != null)
                        strDescription = strDescription + ": " + strDeployAction;

                    // Reports the final step as the current one and passes the incoming custom
                    // state on unchanged.
                    UpdateProgress(iCurrentInstallerDeviceStepIndex,
                        m_deploySteps.TotalStepCount, strDescription, strCustomState);

                    // Transform strCustomState to a
                    //CmdQueueCustomStateDeployPackageParser
                    DeployCmdQueueCustomStateDeployPackageParser customParser = 
                        new DeployCmdQueueCustomStateDeployPackageParser(strCustomState);

                    // Recovers the GUID stored by Commit; when the state holds none, no completion
                    // event is raised.
                    string strUserActionGuid = customParser.GetUserActionGuid();
                    if (strUserActionGuid != null)
                    {
                        // The Guid constructor throws FormatException if the stored text is not a
                        // valid GUID.
                        Guid userActionGuid = new Guid(strUserActionGuid);
                        m_SignalCompletedUserAction(userActionGuid,
                            iCurrentInstallerDeviceStepIndex,
                            m_deploySteps.TotalStepCount,
                            strDescription, strCustomState);
                    }

                    // Delete deploy steps serialization
                    Privitix.IO.FileAccess fileAccess =
                        new Privitix.IO.FileAccess(GetCommandDeployStepsFilePath());

                    // Removes the per-command steps file once the run is finished. A failed delete
                    // is only logged, and the method still reports completion.
                    bool bFileDeleted = fileAccess.DeleteXmlFile();
                    if(!bFileDeleted)
                        m_nlog.Warn("Could not delete deploy steps file for command ID {0}", this.ID);

                    // Turn off access block to items in the database.
                    if (RequireBlockEnabled) DAOFactory.BlockEnabled = false;

                    // The finished description is logged at info level after the block is
                    // released.
                    m_nlog.Info(strDescription);
                }
                else
                {
                    // Need to execute next step.
                    SetNextCommandStepIndex(iCurrentInstallerDeviceStepIndex + 1);

                    // Read back through the virtual getter, so an override of the setter or getter
                    // can change which index is executed.
                    int iNextStepIndex = GetNextCommandStepIndex();

                    // Don't allow next step index to be larger than the total step count.
                    if (iNextStepIndex > m_deploySteps.TotalStepCount)
                    {
                        // Rejects an acknowledged index beyond the total. With 5 steps, an
                        // acknowledgement of 7 gives 8 and throws, while 4 gives 5 and runs.
                        throw new InvalidOperationException("The next step index was larger than the total number of deploy steps.");
                    }

                    // Execute next step.
                    DeployStepBag deployStep =
                        m_deploySteps.GetDeployStepBagByStepIndex(iNextStepIndex);

                    // Progress uses the global index of the step about to run, together with the
                    // incoming custom state.
                    UpdateProgress(iNextStepIndex,
                        m_deploySteps.TotalStepCount,
                        "Executing " + deployStep.Name,
                        strCustomState);

                    // Logs the command's package ID; the device's ID has already been checked to
                    // match it.
                    m_nlog.Info("Executing deploy package ID {0} step index {1} step name {2}",
                        iCommandDeployPackageID, iNextStepIndex, deployStep.Name);

                    // A new parameter list and a new executer are created for each step; nothing
                    // is shared with the earlier call in Commit.
                    List<DeployOperationParameter> lstParameters = new List<DeployOperationParameter>();

                    // The operation receives the global 1-based index as StepIndex, the value
                    // PendingCommit reads from field 3 of the next answer.
                    AddRequiredParameters(deployStep, iNextStepIndex, lstParameters);

                    DeployOperation deployOperation = deployStep.ToDeployOperation();

                    DeployOperationExecuter deployOperationExecuter = new DeployOperationExecuter();

                    // As in Commit, the method returns without a result from the step; the run
                    // stays pending, and the next device answer drives the following step.
                    deployOperationExecuter.ExecuteAsync(deployOperation, lstParameters);
                }
            }
            else
            {
                // Unknown data from device.
                string strErrorDesc = String.Format("Unknown data from device. Sentence:{0}", sentence);

                // Sentences that are not FRROW, and FRROW sentences with a field count other than
                // 6, end here.
                m_nlog.Error(strErrorDesc);
                throw new WelmeRelDeployException(
                    WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_UNKNOWN_DATA_FROM_DEVICE +
                    WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strErrorDesc);
            }

            // False means more steps are pending; true is returned only after the final step has
            // been acknowledged and cleaned up.
            return bIsExecutionFinished;
        }
         
         /// <summary>
         /// Sets current deploy package ID.
         /// </summary>
         /// <param name="iDeployPackageID">Current deploy package ID</param>
        protected virtual void SetCurrentCommandDeployPackageID(int iDeployPackageID)
        {
            // Within this class, only DoProcessSentence calls this setter.
            m_iCurrentCommandDeployPackageID = iDeployPackageID;
        }

        /// <summary>
        /// Gets current deploy package ID.
        /// </summary>
        /// <returns>Current deploy package ID.</returns>
        protected virtual int GetCurrentCommandDeployPackageID()
        {
            // Commit, PendingCommit and AddRequiredParameters all read the package ID through this
            // getter, so an override changes the ID used in comparisons, parameters and log
            // messages alike.
            return m_iCurrentCommandDeployPackageID;
        }


        /// <summary>
        /// Sets current deploy package ID.
        /// </summary>
        /// <param name="iDeployPackageID">Current deploy package ID</param>
        protected virtual void SetCurrentInstallerDeviceDeployPackageID(int iDeployPackageID)
        {
            m_iCurrentDeviceInstallerDeployPackageID = iDeployPackageID;
        }

        /// <summary>
        /// Gets current deploy package ID.
        /// </summary>
        /// <returns>Current deploy package ID.</returns>
        protected virtual int GetCurrentInstallerDeviceDeployPackageID()
        {
            // Returns the ID parsed from field 2 of the last device answer, or 0 before any
            // answer.
            return m_iCurrentDeviceInstallerDeployPackageID;
        }

        /// <summary>
        /// Sets current installer device step index.
        /// </summary>
        /// <param name="iStepIndex">Current installer device step index</param>
        protected virtual void SetCurrentInstallerDeviceStepIndex(int iStepIndex)
        {
            m_iCurrentInstallerDeviceStepIndex = iStepIndex;
        }

        /// <summary>
        /// Gets current installer device step index.
        /// </summary>
        /// <returns>Current installer device step index.</returns>
        protected virtual int GetCurrentInstallerDeviceStepIndex()
        {
            // Returns field 3 of the last answer; PendingCommit compares it with TotalStepCount to
            // decide between finishing and running the next step.
            return m_iCurrentInstallerDeviceStepIndex;
        }

        /// <summary>
        /// Gets current installer device deploy operation.
        /// </summary>
        /// <returns>Current installer device deploy operation.</returns>
        protected virtual string GetCurrentInstallerDeviceDeployOperation()
        {
            return m_strCurrentDeviceInstallerDeployOperation;
        }

        /// <summary>
        /// Sets current installer device deploy operation.
        /// </summary>
        /// <param name="strDeviceInstallerDeployOperation">Current installer device deploy operation.</param>
        protected virtual void SetCurrentInstallerDeviceDeployOperation(string strDeviceInstallerDeployOperation)
        {
            m_strCurrentDeviceInstallerDeployOperation = strDeviceInstallerDeployOperation;
        }

        /// <summary>
        /// Gets current installer device state.
        /// </summary>
        /// <returns>Current installer device state.</returns>
        protected virtual string GetCurrentInstallerDeviceState()
        {
            // Holds field 4 of the last answer. PendingCommit calls StartsWith on the returned
            // value, so an override must not return null.
            return m_strCurrentDeviceInstallerState;
        }

        /// <summary>
        /// Sets current installer device state.
        /// </summary>
        /// <param name="strDeviceInstallerState">Current installer device state.</param>
        protected virtual void SetCurrentInstallerDeviceState(string strDeviceInstallerState)
        {
            m_strCurrentDeviceInstallerState = strDeviceInstallerState;
        }

        /// <summary>
        /// Gets current installer device error.
        /// </summary>
        /// <returns>Current installer device error.</returns>
        protected virtual string GetCurrentInstallerDeviceError()
        {
            // Holds field 5 of the last answer. A null or empty value means the device sent no
            // error text, and the state string is used in the exception instead.
            return m_strCurrentDeviceInstallerError;
        }

        /// <summary>
        /// Sets current installer device error.
        /// </summary>
        /// <param name="strDeviceInstallerError">Installer device error.</param>
        protected virtual void SetCurrentInstallerDeviceError(string strDeviceInstallerError)
        {
            m_strCurrentDeviceInstallerError = strDeviceInstallerError;
        }

        /// <summary>
        /// Sets next deploy package step index.
        /// </summary>
        /// <param name="iStepIndex">Next deploy package step index.</param>
        protected virtual void SetNextCommandStepIndex(int iStepIndex)
        {
            m_iNextCommandStepIndex = iStepIndex;
        }

        /// <summary>
        /// Gets next deploy package step index.
        /// </summary>
        /// <returns>Next deploy package step index.</returns>
        protected virtual int GetNextCommandStepIndex()
        {
            return m_iNextCommandStepIndex;
        }


        /// <summary>
        /// Gets the deploy action of the deployment (install or uninstall).
        /// </summary>
        /// <returns>Deploy action.</returns>
        protected virtual String GetDeployAction()
        {
            // Null by default, which leaves descriptions built from the command or step name and
            // leaves error texts without a prefix.
            return null;
        }

        /// <summary>
        /// Gets a list with replacement deploy steps for a deploy package
        /// after a certain step index.
        /// </summary>
        /// <param name="deployPackageDeploySteps">The deploy package deploy steps.</param>
        /// <param name="iDeployPackageStepIndex">Deploy package step index.</param>
        /// <returns>List with replacement deploy steps or null to indicate no replacement step needed.</returns>
        protected virtual List<DeployStepBag> GetReplacementDeployPackageDeployStepsAfterStepIndex(
            DeployPackageDeploySteps deployPackageDeploySteps, int iDeployPackageStepIndex)
        {
            // Null by default, so the step list is never altered. Any non-null list, even an empty
            // one, is passed to ReplaceDeployPackageDeployStepsAfterIndex and forces a rewrite of
            // the steps file.
            return null;
        }

        /// <summary>
        /// Set the deploy package name that is used by the end user.
        /// </summary>
        /// <param name="strDeployPackageName">Deploy package name.</param>
        protected virtual void SetCurrentCommandDeployPackageName(string strDeployPackageName)
        {
            // Commit reads this name only when the package ID is not positive.
            this.m_strCurrentCommandDeployPackageName = strDeployPackageName;
        }

        /// <summary>
        /// Get the deploy package name that is used by the end user.
        /// </summary>
        /// <returns>Deploy package name.</returns>
        protected virtual string GetCurrentCommandDeployPackageName()
        {
            return this.m_strCurrentCommandDeployPackageName;
        }

        /// <summary>
        /// Creates deploy package deploy steps.
        /// </summary>
        /// <param name="deployPackageDeploySteps">The deploy package deploy steps to add.</param>
        /// <returns>Associated deploy package bag or null if deploy package not found.</returns>
        protected DeployPackageBag AddDeployPackageDeploySteps(DeployPackageDeploySteps deployPackageDeploySteps)
        {
            // The manager lookup may throw NotFoundException, which is converted below into a
            // deploy exception with the predefined not-found key.
            DeployPackageManager deployPackageManager = new DeployPackageManager();

            try
            {
                // The package's own InstallSteps decide whether the group is added. A package with
                // none is logged and skipped, but its bag is still returned.
                DeployPackageBag deployPackageBag =
                    deployPackageManager.GetDeployPackage(deployPackageDeploySteps.DeployPackageID, true);

                if (deployPackageBag != null && deployPackageBag.InstallSteps.Count > 0)
                {
                    // Appends to m_deploySteps, which must already be non-null when this helper is
                    // called.
                    this.m_deploySteps.DeployPackagesDeploySteps.Add(
                        deployPackageDeploySteps);
                }
                else
                {
                    m_nlog.Info("DeployPackage did not have any install steps.");
                }

                // Returns the bag even when nothing was added, and null when the lookup returns
                // null without throwing.
                return deployPackageBag;
            }
            catch (NotFoundException notFoundEx)
            {
                throw new WelmeRelDeployException(
                    WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYPACKAGE_NOT_FOUND 
                    + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + notFoundEx.Message);
            }
        }

        /// <summary>
        /// Creates a DeploySteps object from a deploy steps XML file if exists.
        /// </summary>
        public virtual DeploySteps CreateCommandDeployStepsFromFile()
        {
            // Returns null when the steps file for this command does not exist; PendingCommit
            // treats that as fatal.
            DeploySteps deploySteps = null;

            string strCommandDeploySteps = GetCommandDeployStepsFilePath();
            if (File.Exists(strCommandDeploySteps))
            {
                // GetDeployStepsFromFile repeats the existence check before reading.
                deploySteps = GetDeployStepsFromFile(strCommandDeploySteps);
            }

            return deploySteps;
        }


        /// <summary>
        /// Adds required execution parameters to a deploy step.
        /// </summary>
        /// <param name="deployStep">The deploy step.</param>
        /// <param name="iStep">The step index.</param>
        /// <param name="lstParameters">List with added parameters.</param>
        void AddRequiredParameters(DeployStepBag deployStep, int iStep, List<DeployOperationParameter> lstParameters)
        {
            // The step's own parameters are copied first, so a default is skipped whenever the
            // list already contains an equal parameter.
            if (deployStep.Parameters != null && deployStep.Parameters.Count > 0)
            {
                lstParameters.AddRange(deployStep.Parameters);
            }

            // Every step receives DeployPackageID and StepIndex, taken from the command's package
            // ID and the global step index.
            this.AddParameterIfNotContains(new DeployOperationParameter("DeployPackageID",
                    GetCurrentCommandDeployPackageID().ToString()), lstParameters);

            this.AddParameterIfNotContains(new DeployOperationParameter("StepIndex",
                    iStep.ToString()), lstParameters);

            // Step names are compared case-sensitively with string.Equals; a name that matches
            // none of these branches gets only the two parameters above.
            if (deployStep.Name.Equals("InstallDbPackages"))
            {
                this.AddParameterIfNotContains(new DeployOperationParameter("DbPackagesPath",
                    ServerConfiguration.PackagesAbsolutePath), lstParameters);
            }
            // Operations that uses shared parameters.
            else if (deployStep.Name.Equals("ColdCopyNMEAServiceFiles"))
            {
                // ColdCopyNMEAServiceFiles, ColdDeleteFiles and RestartNMEAService get the same
                // fixed server name, the same fixed port text and the shared installation
                // settings.
                this.AddParameterIfNotContains(new DeployOperationParameter("SysMonitorServerName",
                    "localhost"), lstParameters);

                this.AddParameterIfNotContains(new DeployOperationParameter("RestarterListenerPort",
                    "11300"), lstParameters);

                AddSharedInstallationParameters(lstParameters);
            }
            else if (deployStep.Name.Equals("ColdDeleteFiles"))
            {
                this.AddParameterIfNotContains(new DeployOperationParameter("SysMonitorServerName",
                    "localhost"), lstParameters);

                this.AddParameterIfNotContains(new DeployOperationParameter("RestarterListenerPort",
                    "11300"), lstParameters);

                AddSharedInstallationParameters(lstParameters);
            }
            else if (deployStep.Name.Equals("SetInstallStatus"))
            {
                // Supplies Installed as the default status. A step built by
                // CreateSetInstallStatusStep already carries its own InstallStatus parameter,
                // which is kept if it counts as equal.
                this.AddParameterIfNotContains(new DeployOperationParameter("InstallStatus",
                    Enum.GetName(typeof(InstallStatus), InstallStatus.Installed)), lstParameters);
            }
            else if (deployStep.Name.Equals("ScanScriptPlugins"))
            {
                // Script plugin scanning gets the absolute plugins path from ServerConfiguration
                // and a fixed virtual path.
                this.AddParameterIfNotContains(new DeployOperationParameter("ScriptPluginsPath",
                    ServerConfiguration.ScriptPluginsAbsolutePath), lstParameters);
                this.AddParameterIfNotContains(new DeployOperationParameter("ScriptPluginsVirtualPath",
                    "~/Resources/ScriptPlugins"), lstParameters);
            }
            else if (deployStep.Name.Equals("ScanPagePlugins"))
            {
                // Page plugin scanning is given the same ScriptPluginsAbsolutePath and the same
                // virtual path as script plugin scanning.
                this.AddParameterIfNotContains(new DeployOperationParameter("PagePluginsPath",
                    ServerConfiguration.ScriptPluginsAbsolutePath), lstParameters);
                this.AddParameterIfNotContains(new DeployOperationParameter("PagePluginsVirtualPath",
                    "~/Resources/ScriptPlugins"), lstParameters);
            }
            else if (deployStep.Name.Equals("RestartNMEAService"))
            {
                this.AddParameterIfNotContains(new DeployOperationParameter("SysMonitorServerName",
                    "localhost"), lstParameters);

                this.AddParameterIfNotContains(new DeployOperationParameter("RestarterListenerPort",
                    "11300"), lstParameters);

                AddSharedInstallationParameters(lstParameters);
            }
        }

        /// <summary>
        /// Adds a parameter if it doesn't exist in the list.
        /// </summary>
        /// <param name="parameter">Parameter to add.</param>
        /// <param name="lstParameters">List of existing parameters.</param>
        void AddParameterIfNotContains(DeployOperationParameter parameter, List<DeployOperationParameter> lstParameters)
        {
            // Duplicates are found with List.Contains, which uses DeployOperationParameter's
            // Equals, so whether two parameters with the same key count as equal depends on that
            // method.
            if (!lstParameters.Contains(parameter))
            {
                lstParameters.Add(parameter);
            }
        }

        /// <summary>
        /// Adds shared installation parameters.
        /// </summary>
        /// <param name="lstParameters">List of parameters.</param>
        private void AddSharedInstallationParameters(List<DeployOperationParameter> lstParameters)
        {
            // This parameter is also reused for uninstall.
            string strNMEAServiceIP = ConfigurationManager.AppSettings["ServerAddress"];

            // This parameter is also reused for uninstall.
            string strNMEAServicePort = ConfigurationManager.AppSettings["NmeaPort"];

            // Both application settings are optional. A missing key yields null from AppSettings,
            // and the matching parameter is not added.
            if (strNMEAServiceIP != null)
                AddParameterIfNotContains(new DeployOperationParameter("NMEAServiceIP",
                    strNMEAServiceIP), lstParameters);

            if (strNMEAServicePort != null)
                AddParameterIfNotContains(new DeployOperationParameter("NMEAServicePort",
                    strNMEAServicePort), lstParameters);
        }

        /// <summary>
        /// Builds a step that sets the given install status and identifies the package by name and
        /// namespace, not by ID. deployPackageBag must not be null. The step takes its name and
        /// description from a new SetInstallStatusOperation instance.
        /// </summary>
        protected DeployStepBag CreateSetInstallStatusStep(
                    InstallStatus installStatus, DeployPackageBag deployPackageBag)
        {
            SetInstallStatusOperation setInstallStatusOperation =
                            new SetInstallStatusOperation();

            List<DeployOperationParameter> parameters = new List<DeployOperationParameter>();
            parameters.Add(new DeployOperationParameter("InstallStatus",
                                Enum.GetName(typeof(InstallStatus), installStatus)));

            parameters.Add(new DeployOperationParameter("DeployPackageName",
                                deployPackageBag.Name));

            parameters.Add(new DeployOperationParameter("DeployPackageNamespace",
                                deployPackageBag.Namespace));

            DeployStepBag step =
                new DeployStepBag(setInstallStatusOperation.Name,
                                    setInstallStatusOperation.Description, parameters);
            return step;
        }

        /// <summary>
        /// Creates a step with a null parameter list, named and described by a new
        /// DeleteDbDeployPackageFilesOperation.
        /// </summary>
        protected DeployStepBag CreateDeleteDbDeployPackageFilesStep()
        {
            DeleteDbDeployPackageFilesOperation deleteDbDeployPackageFiles =
                            new DeleteDbDeployPackageFilesOperation();

            DeployStepBag step =
                new DeployStepBag(deleteDbDeployPackageFiles.Name, deleteDbDeployPackageFiles.Description, null);

            return step;
        }

        /// <summary>
        /// Wraps the given flag text as the CopiedFlag parameter of a step built from
        /// SetDeployPackageFilesCopiedFlagWithRefCountOperation; the text is passed through without
        /// checks.
        /// </summary>
        protected DeployStepBag CreateSetDeployPackageFilesCopiedFlagWithRefCountStep(string strCopiedFlag)
        {
            SetDeployPackageFilesCopiedFlagWithRefCountOperation deployStepOperation =
                            new SetDeployPackageFilesCopiedFlagWithRefCountOperation();
            List<DeployOperationParameter> parameters = new List<DeployOperationParameter>();
            parameters.Add(new DeployOperationParameter("CopiedFlag", strCopiedFlag));

            DeployStepBag step =
                new DeployStepBag(deployStepOperation.Name, deployStepOperation.Description, parameters);

            return step;
        }

        /// <summary>
        /// Both paths are a root, the namespace and the name joined with backslashes. Namespace
        /// "Ns" and name "Pkg" give UpgradeDeployPackagesAbsolutePath\Ns\Pkg as the source and
        /// DeployPackagesAbsolutePath\Ns\Pkg as the destination.
        /// </summary>
        protected DeployStepBag CreateCopyDirectoryStep(DeployPackageBag deployPackageBag)
        {
            CopyDirectoryOperation copyDirectoryOperation =
                            new CopyDirectoryOperation();

            List<DeployOperationParameter> parameters = new List<DeployOperationParameter>();

            string strSourceDirectoryPath = ServerConfiguration.UpgradeDeployPackagesAbsolutePath
                + "\\" + deployPackageBag.Namespace + "\\" + deployPackageBag.Name;

            string strDestinationDirectoryPath = ServerConfiguration.DeployPackagesAbsolutePath
                + "\\" + deployPackageBag.Namespace + "\\" + deployPackageBag.Name;

            parameters.Add(new DeployOperationParameter(
                "SourceDirectoryPath", strSourceDirectoryPath));

            parameters.Add(new DeployOperationParameter(
                "DestinationDirectoryPath", strDestinationDirectoryPath));
            
            DeployStepBag step =
                new DeployStepBag(copyDirectoryOperation.Name,
                                    copyDirectoryOperation.Description, parameters);
            return step;
        }

        /// <summary>
        /// Creates a step with a null parameter list from SetDeployPackagePackageVersionOperation's
        /// name and description.
        /// </summary>
        protected DeployStepBag CreateSetDeployPackagePackageVersionStep()
        {
            SetDeployPackagePackageVersionOperation setDeployPackageVersionOperation =
                            new SetDeployPackagePackageVersionOperation();

            DeployStepBag step =
                new DeployStepBag(setDeployPackageVersionOperation.Name, 
                                  setDeployPackageVersionOperation.Description, null);

            return step;
        }

        /// <summary>
        /// Creates a step with a null parameter list from SetDeployPackageServerVersionOperation's
        /// name and description.
        /// </summary>
        protected DeployStepBag CreateSetDeployPackageServerVersionStep()
        {
            SetDeployPackageServerVersionOperation setDeployPackageServerVersionOperation =
                            new SetDeployPackageServerVersionOperation();

            DeployStepBag step =
                new DeployStepBag(setDeployPackageServerVersionOperation.Name, 
                                  setDeployPackageServerVersionOperation.Description, null);

            return step;
        }

        /// <summary>
        /// The scan path is built the same way as the destination in CreateCopyDirectoryStep, so
        /// both steps point at the same directory for a given bag.
        /// </summary>
        protected DeployStepBag CreateScanDeployPackageDirectoryStep(DeployPackageBag deployPackageBag)
        {
            string strScanDirectoryPath = ServerConfiguration.DeployPackagesAbsolutePath
                + "\\" + deployPackageBag.Namespace + "\\" + deployPackageBag.Name;

            ScanDeployPackageDirectoryOperation scanDeployPackageDirectoryOperation =
                new ScanDeployPackageDirectoryOperation();

            List<DeployOperationParameter> parameters = new List<DeployOperationParameter>();
            parameters.Add(new DeployOperationParameter("ScanDirectoryPath", strScanDirectoryPath));

            DeployStepBag step =
                new DeployStepBag(scanDeployPackageDirectoryOperation.Name,
                    scanDeployPackageDirectoryOperation.Description, parameters);

            return step;
        }

        /// <summary>
        /// Passes the server version string as given, with no checks here.
        /// </summary>
        protected DeployStepBag CreateSetServerVersionStep(string strServerVersion)
        {
            SetServerVersionOperation setServerVersionOperation =
                            new SetServerVersionOperation();

            List<DeployOperationParameter> parameters = new List<DeployOperationParameter>();
            parameters.Add(new DeployOperationParameter("ServerVersion", strServerVersion));

            DeployStepBag step =
                new DeployStepBag(setServerVersionOperation.Name, setServerVersionOperation.Description, parameters);

            return step;
        }

        /// <summary>
        /// A null note produces a step with a null parameter list, not a list holding a null value.
        /// </summary>
        protected DeployStepBag CreateSetInstallNotesStep(string strInstallNotes)
        {
            SetInstallNotesOperation setInstallNotesOperation =
                            new SetInstallNotesOperation();

            List<DeployOperationParameter> parameters = null;

            if (strInstallNotes != null)
            {
                parameters = new List<DeployOperationParameter>();
                parameters.Add(new DeployOperationParameter("InstallNotes", strInstallNotes));
            }

            DeployStepBag step =
                new DeployStepBag(setInstallNotesOperation.Name, setInstallNotesOperation.Description, parameters);

            return step;
        }

        /// <summary>
        /// Handles null the same way as CreateSetInstallNotesStep, with the text placed in a
        /// Description parameter.
        /// </summary>
        protected DeployStepBag CreateSetDescriptionStep(string strDescription)
        {
            SetDescriptionOperation setDescriptionOperation =
                            new SetDescriptionOperation();

            List<DeployOperationParameter> parameters = null;

            if (strDescription != null)
            {
                parameters = new List<DeployOperationParameter>();
                parameters.Add(new DeployOperationParameter("Description", strDescription));
            }

            DeployStepBag step =
                new DeployStepBag(setDescriptionOperation.Name, setDescriptionOperation.Description, parameters);

            return step;
        }

        /// <summary>
        /// Creates a step with a null parameter list from ValidateInstallDependenciesOperation's
        /// name and description.
        /// </summary>
        protected DeployStepBag CreateValidateInstallDependenciesStep()
        {
            ValidateInstallDependenciesOperation validateInstallDependenciesOperation =
                            new ValidateInstallDependenciesOperation();

            DeployStepBag step =
                new DeployStepBag(validateInstallDependenciesOperation.Name,
                    validateInstallDependenciesOperation.Description, null);
            return step;
        }

        /// <summary>
        /// The directory path is passed straight through as DeployPackageDirectoryPath.
        /// </summary>
        protected DeployStepBag CreateValidateConfigFileInstallDependenciesStep(string strDeployPackageDirectoryPath)
        {
            ValidateConfigFileInstallDependenciesOperation validateConfigFileInstallDependenciesOperation =
                            new ValidateConfigFileInstallDependenciesOperation();

            List<DeployOperationParameter> parameters = new List<DeployOperationParameter>();
            parameters.Add(new DeployOperationParameter("DeployPackageDirectoryPath",
                                                                    strDeployPackageDirectoryPath));

            DeployStepBag step =
                new DeployStepBag(validateConfigFileInstallDependenciesOperation.Name,
                                  validateConfigFileInstallDependenciesOperation.Description, parameters);
            return step;
        }

        /// <summary>
        /// Creates a step with a null parameter list from ValidateDeploymentStateOperation's name
        /// and description.
        /// </summary>
        protected DeployStepBag CreateValidateDeploymentStateStep()
        {
            ValidateDeploymentStateOperation validateDeploymentStateOperation =
                            new ValidateDeploymentStateOperation();

            DeployStepBag step =
                new DeployStepBag(validateDeploymentStateOperation.Name,
                                  validateDeploymentStateOperation.Description, null);
            return step;
        }

        /// <summary>
        /// Creates a step with a null parameter list from ValidateUninstallDependenciesOperation's
        /// name and description.
        /// </summary>
        protected DeployStepBag CreateValidateUninstallDependenciesStep()
        {
            ValidateUninstallDependenciesOperation validateUninstallDependenciesOperation =
                            new ValidateUninstallDependenciesOperation();

            DeployStepBag step =
                new DeployStepBag(validateUninstallDependenciesOperation.Name,
                    validateUninstallDependenciesOperation.Description, null);
            return step;
        }

        /// <summary>
        /// The operation type is stored as its enum member name from Enum.GetName, not as its
        /// number.
        /// </summary>
        protected DeployStepBag CreateValidateSupportStateStep(ValidateSupportStateOperation.OperationType operationType)
        {
            List<DeployOperationParameter> parameters = new List<DeployOperationParameter>();
            parameters.Add(new DeployOperationParameter("ValidateSupportStateOperationType",
                                            Enum.GetName(typeof(ValidateSupportStateOperation.OperationType), operationType)));

            ValidateSupportStateOperation validateSupportStateOperation =
                            new ValidateSupportStateOperation();

            DeployStepBag step =
                 new DeployStepBag(validateSupportStateOperation.Name,
                                        validateSupportStateOperation.Description, parameters);
            return step;
        }

        /// <summary>
        /// Gets deploy steps from deploy steps file.
        /// </summary>
        /// <param name="strDeployStepsFilePath">Deploy steps file path.</param>
        /// <returns>Deploy steps.</returns>
        protected DeploySteps GetDeployStepsFromFile(string strDeployStepsFilePath)
        {
            // Returns null when the file is missing; otherwise a new DeploySteps is filled by
            // ImportableXmlReader, and any exception from reading is not caught here.
            DeploySteps deploySteps = null;

            if (File.Exists(strDeployStepsFilePath))
            {
                deploySteps = new DeploySteps();

                ImportableXmlReader xmlReader = new ImportableXmlReader(strDeployStepsFilePath);
                xmlReader.ReadXML(deploySteps);
            }

            return deploySteps;
        }

        /// <summary>
        /// There is one file per command, named from the command ID under DeployAbsolutePath;
        /// command ID 42 maps to deploysteps42.xml. Commit writes it, PendingCommit reads and may
        /// rewrite it, and the finished branch deletes it.
        /// </summary>
        protected string GetCommandDeployStepsFilePath()
        {
            return Path.Combine(ServerConfiguration.DeployAbsolutePath, "deploysteps" + ID + ".xml");
        }

        /// <summary>
        /// Signal user action completed.
        /// </summary>
        /// <param name="userActionGuid"></param>
        /// <param name="iInstallerDeviceStep"></param>
        /// <param name="iNumSteps"></param>
        /// <param name="strDescription"></param>
        /// <param name="strCustomState"></param>
        private void m_SignalCompletedUserAction(Guid userActionGuid, int iInstallerDeviceStep, int iNumSteps,
            string strDescription, string strCustomState)
        {
            // The package bag for the given step is the event publisher; when it is null, no event
            // is raised.
            DeployPackageBag deployPackageBag = m_getDeployPackageBag(iInstallerDeviceStep);

            if (deployPackageBag != null)
            {
                ObjectEventManager objEventManager = new ObjectEventManager();
                // The event name is "Completed" plus the command name. The payload holds the GUID,
                // step, step count, description and custom state, in that order.
                objEventManager.Signal((IPublisher)deployPackageBag,
                    "Completed" + Name,
                    new object[] { userActionGuid, iInstallerDeviceStep, iNumSteps, strDescription, strCustomState });
            }
        }

        /// <summary>
        /// Signal user action begin.
        /// </summary>
        /// <param name="userActionGuid"></param>
        /// <param name="iInstallerDeviceStep"></param>
        /// <param name="iNumSteps"></param>
        /// <param name="strDescription"></param>
        /// <param name="strCustomState"></param>
        private void m_SignalBeginUserAction(Guid userActionGuid, int iInstallerDeviceStep, int iNumSteps,
            string strDescription, string strCustomState)
        {
            // Commit calls this with step 1, so the publisher is the package that owns the first
            // step.
            DeployPackageBag deployPackageBag = m_getDeployPackageBag(iInstallerDeviceStep);

            if (deployPackageBag != null)
            {
                ObjectEventManager objEventManager = new ObjectEventManager();
                // Uses the same payload layout as the completion event, under the name "Begin"
                // plus the command name.
                objEventManager.Signal((IPublisher)deployPackageBag,
                    "Begin" + Name,
                    new object[] { userActionGuid, iInstallerDeviceStep, iNumSteps, strDescription, strCustomState });
            }
        }

        /// <summary>
        /// Gets a deploy package bag for a step.
        /// </summary>
        /// <param name="iStepIndex">Step index.</param>
        /// <returns>Deploy package bag.</returns>
        private DeployPackageBag m_getDeployPackageBag(int iStepIndex)
        {
            // Throws when no package group owns the index. For a positive ID, the result may still
            // be null if the manager finds nothing.
            DeployPackageBag deployPackageBag = null;

            DeployPackageDeploySteps deployPackageDeploySteps =
                            this.m_deploySteps.GetDeployPackageDeployStepsByStepIndex(iStepIndex);

            if (deployPackageDeploySteps == null)
            {
                throw new WelmeRelDeployException(
                    String.Format("No DeployPackageDeploySteps found for step index {0}", iStepIndex));
            }

            // Groups without a positive ID are not looked up; a placeholder bag is assembled from
            // step parameters instead.
            if (deployPackageDeploySteps.DeployPackageID > 0)
            {
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                deployPackageBag =
                    deployPackageManager.GetDeployPackage(deployPackageDeploySteps.DeployPackageID, false);
            }
            else
            {
                // Empty strings are the fallbacks when the DownloadUnzip step, its parameter list
                // or any of its three parameters is missing.
                string strDeployPackageName = "";
                string strDeployPackageNamespace = "";
                string strDeployPackageVersion = "";

                // Try to extract deploy package variables from download unzip step.
                DeployStepBag deployStepBag = 
                    deployPackageDeploySteps.DeploySteps.Find(delegate(DeployStepBag step)
                    {
                        // Only the first step named DownloadUnzip is used, because List.Find stops
                        // at the first match.
                        return step.Name == "DownloadUnzip";
                    });

                if (deployStepBag != null)
                {
                    if (deployStepBag.Parameters != null)
                    {
                        // Each key is looked up separately, and only the first matching parameter
                        // is used.
                        DeployOperationParameter paramDeployPackageName =
                            deployStepBag.Parameters.Find(
                            delegate(DeployOperationParameter param)
                            { return param.Key == "DeployPackageName"; });
                        if (paramDeployPackageName != null)
                        {
                            strDeployPackageName = paramDeployPackageName.Value;
                        }

                        DeployOperationParameter paramDeployPackageNameSpace =
                            deployStepBag.Parameters.Find(
                            delegate(DeployOperationParameter param)
                            { return param.Key == "DeployPackageNamespace"; });
                        if (paramDeployPackageNameSpace != null)
                        {
                            strDeployPackageNamespace = paramDeployPackageNameSpace.Value;
                        }

                        DeployOperationParameter paramDeployPackagePackageVersion =
                            deployStepBag.Parameters.Find(
                            delegate(DeployOperationParameter param)
                            { return param.Key == "DeployPackagePackageVersion"; });
                        if (paramDeployPackagePackageVersion != null)
                        {
                            strDeployPackageVersion = paramDeployPackagePackageVersion.Value;
                        }
                    }
                }

                // The placeholder has ID 0 and status Uninstalled, holds the found name, namespace
                // and version, and has empty or null values everywhere else.
                deployPackageBag = new DeployPackageBag(0, strDeployPackageName, strDeployPackageNamespace,
                    "", "", "", "", strDeployPackageVersion, "",
                    null, InstallStatus.Uninstalled, "", null, null, null);
            }

            return deployPackageBag;
        }
    }
}
