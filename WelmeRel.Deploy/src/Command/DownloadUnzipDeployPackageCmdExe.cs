/*
 * Collects the settings for a deploy-package download from FRVAL name/value sentences and turns
 * them into one group of deploy steps. DoProcessSentence is called per sentence and stores each
 * recognised value in a field. DeployOperationName, ParameterKey and ParameterValue sentences
 * build extra steps that run after the download. When MoreDataNeeded turns false, the step still
 * being built is added to the list. CreateDeployPackagesDeploySteps then reads the fields to
 * build: an optional backup copy, a deploy-state validation step, the download-and-unzip step, and
 * the extra steps, in that order.
 */
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.Configuration;
using WelmeRel.Deploy.Operation;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using NLog;

namespace WelmeRel.Deploy.Command
{
    /// <summary>
    /// Implements the "_DownloadUnzipDeployPackage" server command. <see cref="DownloadUnzipOperation"/> for more information. 
    /// </summary>
    [Loadable(Installable = true, Description = "Downloads and unzips a zip file containing a deploy package")]
    public class DownloadUnzipDeployPackageCmdExe : ExecuteDeployOperationsCmdBase
    {
        #region --- Private/Protected

        /// <summary>
        /// Download settings taken from FRVAL sentences; each stays null until a sentence with its
        /// name arrives, and is passed on as a string without being checked here.
        /// </summary>
        string m_strDownloadUrl = null;
        string m_strTempDownloadPath = null;
        string m_strDestinationRootPath = null;
        string m_strDeployPackageName = null;
        string m_strDeployPackageNamespace = null;
        string m_strDeployPackagePackageVersion = null;
        string m_strDeployPackageServerVersion = null;
        /// <summary>
        /// Kept as text; it is not parsed in this class but handed to the download operation as a
        /// parameter.
        /// </summary>
        string m_strWebRequestResponseTimeout = null;
        string m_strCheckSum = null;
        /// <summary>
        /// Becomes true only when a BackupDeployPackage value parses to exactly 1; a later value of
        /// 0 does not reset it.
        /// </summary>
        bool m_bBackupDeployPackage = false;

        /// <summary>
        /// Finished extra steps, in the order their DeployOperationName sentences arrived; they are
        /// appended after the download step.
        /// </summary>
        List<DeployStepBag> m_lstAppendDeploySteps = new List<DeployStepBag>();
        /// <summary>
        /// Step currently being assembled; it collects parameters until the next
        /// DeployOperationName or the end of data adds it to the extra steps.
        /// </summary>
        DeployStepBuilder m_deployStepBuilder = null;
        /// <summary>
        /// Parameter being assembled; a ParameterKey starts it and a ParameterValue completes it
        /// and adds it to the current step.
        /// </summary>
        DeployOperationParameterBuilder m_deployOperationParameterBuilder = null;
        Logger m_nlog = LogManager.GetCurrentClassLogger();
        
        protected override bool RequireBlockEnabled
        {
            get { return false; }
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Non-FRVAL sentences skip the parsing block but still reach the end-of-data check
            // below.
            m_nlog.Trace("Enter Sentence = {0}", sentence);

            // Handle our FRVAL sentences
            if (Privitix.Nmea.FRVAL.IsFRVAL(sentence))
            {
                // Any parse failure, including int.Parse rejecting a BackupDeployPackage value, is
                // logged and only this sentence is ignored; values stored earlier are kept.
                try
                {
                    Privitix.Nmea.FRVAL frval = new FRVAL(sentence);

                    // Names are matched one per sentence; if a name arrives twice, the later value
                    // overwrites the earlier one.
                    if (frval.IsName("DownloadUrl"))
                    {
                        m_strDownloadUrl = frval.Value;
                    }
                    else if (frval.IsName("TempDownloadPath"))
                    {
                        m_strTempDownloadPath = frval.Value;
                    }
                    else if (frval.IsName("DestinationRootPath"))
                    {
                        m_strDestinationRootPath = frval.Value;
                    }
                    else if (frval.IsName("DeployPackageName"))
                    {
                        m_strDeployPackageName = frval.Value;
                    }
                    else if (frval.IsName("DeployPackageNamespace"))
                    {
                        m_strDeployPackageNamespace = frval.Value;
                    }
                    else if (frval.IsName("DeployPackagePackageVersion"))
                    {
                        m_strDeployPackagePackageVersion = frval.Value;
                    }
                    else if (frval.IsName("DeployPackageServerVersion"))
                    {
                        m_strDeployPackageServerVersion = frval.Value;
                    }
                    else if (frval.IsName("WebRequestResponseTimeout"))
                    {
                        m_strWebRequestResponseTimeout = frval.Value;
                    }
                    else if (frval.IsName("CheckSum"))
                    {
                        m_strCheckSum = frval.Value;
                    }
                    else if (frval.IsName("BackupDeployPackage"))
                    {
                        if (!string.IsNullOrEmpty(frval.Value))
                        {
                            // int.Parse throws on text such as "yes", which the catch below logs;
                            // a value like "2" parses but leaves the flag false.
                            int nValue = int.Parse(frval.Value);
                            if (nValue == 1)
                            {
                                m_bBackupDeployPackage = true;
                            }
                        }
                    }
                    // Notify/Action FRVALS
                    else if (frval.IsName("DeployOperationName"))
                    {
                        // A new operation name closes the previous step: for the sequence name A,
                        // key k, value v, name B, step A with parameter k=v is added here and B
                        // becomes the open step.
                        if (m_deployStepBuilder != null)
                        {
                            m_lstAppendDeploySteps.Add(m_deployStepBuilder.ToBag());
                        }

                        m_deployStepBuilder = new DeployStepBuilder();
                        // A fresh parameter builder means a ParameterValue arriving before this
                        // step's first ParameterKey does not reuse the previous step's key.
                        m_deployOperationParameterBuilder = new DeployOperationParameterBuilder();

                        m_deployStepBuilder.Name = frval.Value;
                    }                    
                    else if (frval.IsName("ParameterKey"))
                    {
                        // Each key starts a new parameter, so a value always pairs with the most
                        // recent key.
                        m_deployOperationParameterBuilder = new DeployOperationParameterBuilder();
                        m_deployOperationParameterBuilder.Key = frval.Value;
                    }                    
                    else if (frval.IsName("ParameterValue"))
                    {
                        // Parameters are only added when their value arrives; a key with no
                        // following ParameterValue is dropped.
                        if (m_deployOperationParameterBuilder != null)
                        {
                            m_deployOperationParameterBuilder.Value = frval.Value;
                        }
                        
                        if (m_deployStepBuilder != null)
                        {                            
                            // Without a preceding DeployOperationName there is no step to hold the
                            // parameter, so it is not kept.
                            m_deployStepBuilder.Parameters.Add(m_deployOperationParameterBuilder.ToBag());                            
                        }    
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.Error("Could not parse FRVAL from sentence. Error message: {0}", ex.Message == null ? "" : ex.Message);
                }               
            }           

            // No further DeployOperationName will close the last open step, so it is added to the
            // extra steps here once the data is complete.
            if (MoreDataNeeded == false)
            {
                if (m_deployStepBuilder != null)
                {                    
                    if (m_lstAppendDeploySteps != null)
                    {
                        m_lstAppendDeploySteps.Add(m_deployStepBuilder.ToBag());                        
                    }                    
                }
            }

            m_nlog.Trace("Exit");
        }

        /// <summary>
        /// Overrides Command Commit - calls Base Commit
        /// </summary>
        public override void Commit()
        {
            // Always refresh before commit, to prevent currently deployed deploy package errors and display in GG
            SetCurrentCommandDeployPackageName(m_strDeployPackageName);

            // The package name is set before delegating, so the base commit works with the name
            // received from the sentences.
            base.Commit();
        }

        /// <summary>
        /// Overrides Command PendingCommit
        /// </summary>
        /// <param name="oDeviceData"></param>
        /// <param name="strCustomState"></param>
        /// <returns></returns>
        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            // Always refresh before commit, to prevent currently deployed deploy package errors and display in GG
            SetCurrentCommandDeployPackageName(m_strDeployPackageName);

            // Same refresh as in Commit, applied before the base class handles the pending commit.
            return base.PendingCommit(oDeviceData, strCustomState);
        }

        #endregion
        #region --- Public

        /// <summary>
        /// (Overrides) Return true if we need an ack from the client (device)
        /// </summary>
        public override bool RequiresAck
        {
            get
            {
                // Returning true means the command expects an acknowledgement back from the
                // device.
                return true;
            }
        }
        
        /// <summary>
        /// Name of command. 
        /// </summary>
        public override string Name
        {
            get { return "_DownloadUnzipDeployPackage"; }
        }

        /// <summary>
        /// Namespace of command. 
        /// </summary>
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// Need to be executed in Message Queue
        /// </summary>
        public override QueueExecuteMode QueueExecuteMode
        {
            get { return Privitix.Message.QueueExecuteMode.DoNotCare; }
        }

        /// <summary>
        /// Builds the single group of steps handed to the server deploy manager, using the fields
        /// filled by DoProcessSentence.
        /// </summary>
        protected override List<DeployPackageDeploySteps> CreateDeployPackagesDeploySteps()
        {
            // Create List of DeployPackageDeploySteps for the Server Deploy Manager
            List<DeployPackageDeploySteps> lstDeployPackageDeploySteps = new List<DeployPackageDeploySteps>();

            // Add initial DeployPackageDeploySteps singular entry for deploy state check
            DeployPackageDeploySteps deployPackageDeployStepsFirst = new DeployPackageDeploySteps();
            deployPackageDeployStepsFirst.DeployPackageID = 0;
            //
            // Add deploy state validation
            DeployStepBag deployStepEnsureCurrentDeployState = CreateValidateDeploymentStateStep();
            // The validation step is first in the list at this point; the optional backup step is
            // later inserted in front of it.
            deployPackageDeployStepsFirst.DeploySteps.Add(deployStepEnsureCurrentDeployState);

            // Download Operation
            DownloadUnzipOperation deployOperationDownload = new DownloadUnzipOperation();
            List<DeployOperationParameter> lstDeployOperationParameterDownload = new List<DeployOperationParameter>();


            // TempDownloadPath is the only optional parameter and is left out when not received;
            // every other parameter below is added even when its value is null.
            if (m_strTempDownloadPath != null)
            {
                lstDeployOperationParameterDownload.Add(new DeployOperationParameter("TempDownloadPath", m_strTempDownloadPath));
            }
            lstDeployOperationParameterDownload.Add(new DeployOperationParameter("DestinationRootPath", m_strDestinationRootPath));
            lstDeployOperationParameterDownload.Add(new DeployOperationParameter("DownloadUrl", m_strDownloadUrl));            
            lstDeployOperationParameterDownload.Add(new DeployOperationParameter("DeployPackageName", m_strDeployPackageName));
            lstDeployOperationParameterDownload.Add(new DeployOperationParameter("DeployPackageNamespace", m_strDeployPackageNamespace));
            lstDeployOperationParameterDownload.Add(new DeployOperationParameter("DeployPackagePackageVersion", m_strDeployPackagePackageVersion));
            lstDeployOperationParameterDownload.Add(new DeployOperationParameter("DeployPackageServerVersion", m_strDeployPackageServerVersion));
            lstDeployOperationParameterDownload.Add(new DeployOperationParameter("WebRequestResponseTimeout", m_strWebRequestResponseTimeout));
            lstDeployOperationParameterDownload.Add(new DeployOperationParameter("CheckSum", m_strCheckSum));            

            // The operation instance is used only to supply the step's name and description; the
            // step itself carries just these strings and the parameter list.
            DeployStepBag deployStepBagDownload = new DeployStepBag(deployOperationDownload.Name, deployOperationDownload.Description, lstDeployOperationParameterDownload);
            deployPackageDeployStepsFirst.DeploySteps.Add(deployStepBagDownload);

            // Create backup step and insert as first step
            if (m_bBackupDeployPackage == true)
            {
                CopyDirectoryOperation deployOperationBackupDeployPackage = new CopyDirectoryOperation();
                List<DeployOperationParameter> lstDeployOperationParameterBackupDeployPackage = new List<DeployOperationParameter>();
                // Paths are joined with backslashes: namespace "Ns" and name "Pkg" give
                // DeployPackagesAbsolutePath\Ns\Pkg as source and BackupsAbsolutePath\Ns\Pkg as
                // destination.
                string strBackupSourceDir = Privitix.Configuration.ServerConfiguration.DeployPackagesAbsolutePath + @"\" + m_strDeployPackageNamespace + @"\" + m_strDeployPackageName;
                string strBackupDestinationDir = Privitix.Configuration.ServerConfiguration.BackupsAbsolutePath + @"\" + m_strDeployPackageNamespace + @"\" + m_strDeployPackageName;

                m_nlog.Info("Download command will backup the deploy package before download: Copy source dir {0} to destination dir {1}", strBackupSourceDir, strBackupDestinationDir);

                lstDeployOperationParameterBackupDeployPackage.Add(new DeployOperationParameter("SourceDirectoryPath", strBackupSourceDir));
                lstDeployOperationParameterBackupDeployPackage.Add(new DeployOperationParameter("DestinationDirectoryPath", strBackupDestinationDir));

                DeployStepBag deployStepBagBackupDeployPackage = new DeployStepBag(deployOperationBackupDeployPackage.Name, deployOperationBackupDeployPackage.Description, lstDeployOperationParameterBackupDeployPackage);
                // Inserting at index 0 makes the final order backup, validate, download-unzip,
                // then the extra steps, so the existing package is copied before the download
                // replaces it.
                deployPackageDeployStepsFirst.DeploySteps.Insert(0, deployStepBagBackupDeployPackage);
            }

            // Extra steps from the sentences run after the download, in the order they were
            // received.
            deployPackageDeployStepsFirst.DeploySteps.AddRange(m_lstAppendDeploySteps);

            deployPackageDeployStepsFirst.DeployPackageName = m_strDeployPackageName;
            deployPackageDeployStepsFirst.DeployPackageNamespace = m_strDeployPackageNamespace;

            // The returned list holds exactly one group.
            lstDeployPackageDeploySteps.Add(deployPackageDeployStepsFirst);

            return lstDeployPackageDeploySteps;
        }

        #endregion
    }
}
