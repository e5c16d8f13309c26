/*
 * Executes the _Maintenance command. After checking that the session belongs to the system user,
 * it queues a _PostProcessor command and then a _MaintenanceCleanup command to the _BACKGROUND
 * device of the command user. Last, it asks the command queue manager to resend failed guaranteed
 * commands. Each step has its own try/catch, so a failure is logged and the later steps still run.
 */
using System;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using Privitix.Directory;
using NLog;
using WelmeRel.Online.Command;
using Privitix.DAO;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.PostProcessing
{
    [Loadable(Description = "Maintenance Command", Installable = true)]
    public class MaintenanceCmdExe : OutgoingSystemCmd
    {
        /// <summary>
        /// Begin, DoProcessSentence and Rollback do nothing: incoming sentences are ignored and all
        /// work happens in Commit.
        /// </summary>
        public override void Begin ( )
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
        }

        public override void Rollback ( )
        {
        }

        // Commit
        public override void Commit()
        {
            m_nlog.Info("Start background Maintenance");

            // The start message is already logged when this check throws QueueFatalError, so a
            // rejected run logs a start without an end.
            if (Session.CurrentSession.User.Username != User.SYSTEM_USERNAME)
            {
                throw new QueueFatalError("User not authorized to run this command");
            }

            #region PostProcessor
            try
            {
                GateUser gu = new GateUser();
                gu.LoadByUsername(User.CMD_USERNAME);

                Device dev = new Device();
                // Each step loads the command user and its device again, so a failed load in one
                // step does not stop the other steps from trying.
                dev.LoadByNameAndOwner("_BACKGROUND", gu);

                WelmeRelClientDirect client = new WelmeRelClientDirect();
                // Connects as the session user, which the check above has limited to the system
                // user.
                client.Connect(Session.CurrentSession.User as GateUser);


                // Queues post-processing as a separate command instead of running it inline.
                PostProcessorCmdBuilder cmd = new PostProcessorCmdBuilder(
                    new Privitix.Nmea.ROUTE(
                    "device", dev.ID.ToString(), "direct"));

                client.CmdToServer(cmd);

                client.Disconnect();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Maintenance PostProcessor failed", ex);
            }

            #endregion PostProcessor

            #region MaintenanceCleanupCmd
            try
            {
                GateUser gu = new GateUser();
                gu.LoadByUsername(User.CMD_USERNAME);

                Device dev = new Device();
                dev.LoadByNameAndOwner("_BACKGROUND", gu);

                WelmeRelClientDirect client = new WelmeRelClientDirect();
                client.Connect(Session.CurrentSession.User as GateUser);

                ROUTE route = new ROUTE("device", dev.ID.ToString(), "direct");

                // No start time is passed, so the cleanup executor stamps its own start on its
                // first commit and its 30-minute limit counts from that run.
                MaintenanceCleanupCmdBuilder cmd = new MaintenanceCleanupCmdBuilder(route);
                               
                client.CmdToServer(cmd);

                client.Disconnect();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Maintenance MaintenanceCleanupCmd failed", ex);
            }
            #endregion MaintenanceCleanupCmd

            #region RetryCommands
            try
            {
                CmdQueueManager cqm = CmdQueueManager.Manager;
                // Retries failed guaranteed commands after the cleanup command has been queued.
                cqm.SendAllFailedGuaranteed();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Maintenance SendAllFailedGuaranteed failed", ex);
            }
            #endregion RetryCommands

            m_nlog.Info("End background Maintenance");
            
            // Reached whether or not the three steps succeeded, since each one catches and logs
            // its own errors.
            base.Commit();
        }


        // RequiresAck
        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        // QueueExecuteMode
        public override QueueExecuteMode QueueExecuteMode
        {
            get
            {
                // ForceAsync and no acknowledgement let the sender go on without waiting for the
                // maintenance work.
                return QueueExecuteMode.ForceAsync;
            }
        }

        // Name
        public override string Name
        {
            // Matches the command name that MaintenanceCmdBuilder sends.
            get { return "_Maintenance"; }

        }

        // Namespace
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        private Logger m_nlog = LogManager.GetLogger("MaintenanceService");
    }
}
