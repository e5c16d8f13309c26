#region Using Directives

using System;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Templating;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net.Direct;
using Privitix.Nmea.Command;
using NLog;

#endregion

namespace WelmeRel.Online.Directory.Command
{
    /// Summary description for MergeApplicationsCmdExe.
    [Loadable(Installable = true)]
    public class MergeApplicationCmdExe : OutgoingSystemCmd
    {
        /// <summary>
        /// Sentence name of the command
        /// </summary>
        public override string Name
        {
            get { return "_MergeApplication"; }
        }

        /// <summary>
        /// Namespace of the command
        /// </summary>
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        public override bool RequiresAck
        {
            get { return false; }
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceSync; }
        }

        #region Sentence Properties

        public int SourceApplicationID { get; set; }
        public int TargetApplicationID { get; set; }
        public TemplateMode Mode { get; set; }
        protected string BaseUrl { get; set; }

        #endregion

        #region Command execution implementation

        /// <summary>
        /// Processes the FRVAL sentences that hold the merge parameters.
        /// </summary>
        /// <param name="sentence">The sentence to be processed</param>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frVal = new FRVAL(sentence);

                if (frVal.IsName("SourceApplicationID"))
                    SourceApplicationID = Convert.ToInt32(frVal.Value);
                else if (frVal.IsName("TargetApplicationID"))
                    TargetApplicationID = Convert.ToInt32(frVal.Value);
                else if (frVal.IsName("Mode"))
                    Mode = (TemplateMode)Enum.Parse(typeof(TemplateMode), frVal.Value);
                else if (frVal.IsName("BaseUrl"))
                    BaseUrl = frVal.Value;
            }
        }

        static private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Commits the command and merges the source application into the target application.
        /// </summary>
        public override void Commit()
        {
            Application targetApplication = null;

            try
            {
                // Verify permissions

                if (Mode == TemplateMode.Copy)
                {
                    AssertApplicationPrivileges(
                        new[] 
                        {
                            "_CreateApplication",
                        }
                    );
                }
                else
                {
                    Application existingApp = new Application();
                    existingApp.LoadByID(TargetApplicationID);

                    ApplicationTagManager.AssertTaggedApplicationPrivilege(
                        "_EditApplication", 
                        TargetApplicationID, existingApp.BOType);
                }
                
                // Retrieves application objects for default and new application.
                targetApplication = (Application)Application.CreateBoItem("applications", "application_id", TargetApplicationID);
                var sourceApplication = (Application)Application.CreateBoItem("applications", "application_id", SourceApplicationID);
                
                var tempManager = new TemplateManager();
                tempManager.Merge(sourceApplication, targetApplication, Guid.Empty);

                m_nlog.Info("ResetApplicationCache");
                // The target's cached settings are reset after the merge so the merged settings
                // are read on next use.
                SettingsManager.ResetApplicationCache(TargetApplicationID);

                WelmeRelClientDirect cmdclient = new WelmeRelClientDirect();
                cmdclient.Connect(Privitix.Directory.Session.CurrentSession.User as GateUser);
                // All users of the target application are disconnected, so they reconnect with the
                // merged setup.
                cmdclient.CmdToServer(new DisconnectDeviceCmdBuilder(targetApplication.ID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));
                cmdclient.Disconnect();

                // Commits the command.
                base.Commit();

                // Mirrored servers are told to reset their cache only after base.Commit has
                // completed.
                new SettingsManager.SettingsManagerMirrorer().TriggerResetApplicationCache(TargetApplicationID);
            }
            catch (Exception e)
            {
                string strError = string.Format("Could not {0} application{1}. {2}",
                    Mode == TemplateMode.Copy ? "copy" : "merge",
                    Mode == TemplateMode.Copy ? "" : "s",
                    e.Message);
                m_nlog.ErrorException(strError, e);

                // In Copy mode the target was created for this copy, so it is removed on failure.
                // In merge modes the existing target is kept.
                if (targetApplication != null && Mode == TemplateMode.Copy)
                {
                    // Delete the application we just created
                    targetApplication.Remove();
                    targetApplication.Update();
                }

                // QueueFatalError tells the queue the command failed. The error message reads
                // "copy application" in Copy mode and "merge applications" otherwise.
                throw new QueueFatalError(strError, e);
            }
        }

        /// <summary>
        /// Begins the command. Not used in this command.
        /// </summary>
        public override void Begin()
        {
        }

        /// <summary>
        /// Rollback of the command. Not used in this command.
        /// </summary>
        public override void Rollback()
        {
        }

        static public CmdQueueItemBag GetLatestItem(int iApplicationID)
        {
            var user = new GateUser();
            user.LoadByUsername(Privitix.Directory.User.BATCHCMD_USERNAME);
            var reader = new CmdQueueItemReader();
            // NOTE: This is not exact. The expression is applied to the whole command, so if merging multiple applications
            // it will not find the latest item that merged this specific app.
            return reader.GetLatestItem(user.ID, "_MergeApplication", "$FRVAL,TargetApplicationID," + iApplicationID + "%");
        }

        #endregion
    }
}
