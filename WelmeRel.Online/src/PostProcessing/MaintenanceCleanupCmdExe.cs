/*
 * Runs the periodic maintenance cleanup as a command only the system user may commit. Commit works
 * through four sections, each in its own try/catch, so a failure is logged and the next section
 * still runs. The sections send a cleanup for one removed user, delete command queue entries older
 * than three months in batches, send a cleanup for each deleted event rule, and, only when no user
 * was picked, send a cleanup for each removed application. While more than one removed user
 * remains, the command re-sends itself with the original start time, so the chain stops once
 * thirty minutes have passed since that start.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Message;
using Privitix.Localization;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.DAO;
using NLog;
using Privitix.Directory.DAO;
using WelmeRel.Online.Directory.DAO;
using Privitix.DAO;
using WelmeRel.Tracks;
using WelmeRel.Online.Directory.Command;
using WelmeRel.Online.Event.Command;
using WelmeRel.Online.Event;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.PostProcessing
{
    [Loadable(Description="Maintenance Cleanup Command", Installable=true)]
    public class MaintenanceCleanupCmdExe : OutgoingSystemCmd
    {
        #region ICmdExe Members

        public override void Begin ( )
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Only an FRVAL named Started is used, and other sentences are ignored. It carries the
            // start of the first run in a requeued chain.
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frVal = new FRVAL(sentence);

                if (frVal.IsName("Started"))
                {
                   m_dtStarted = (DateTime)FRVAL.ToValue(frVal.Value, typeof(DateTime));
                }
            }
        }

        public override void Rollback ( )
        {
        }

        // Commit
        public override void Commit()
        {
            // Any user other than the system user fails with QueueFatalError before any work is
            // done.
            if (Session.CurrentSession.User.Username != User.SYSTEM_USERNAME)
                throw new QueueFatalError("User not authorized to run this command");

            if (m_dtStarted == DateTime.MinValue)
            {
                // No Started value means this is the first run of a chain, so the clock starts
                // now.
                m_dtStarted = DateTime.UtcNow;
            }


            // Past the limit, the command completes without doing any cleanup and without
            // requeuing, which ends the chain.
            if (m_HasExceededExecutionTime())
            {
                base.Commit();
                return;
            }

            m_nlog.Info("Start background Maintenance Cleanup");

            

            #region Users
            // Deleted users will automatically be renamed from [username] to [random] since the databasemodel is unique on [username]
            // Missing this, can cause problems since the ui will use the username = "1@anonymous." + [random] as a unique key in some places.

            int iId = 0;
            int iUserCount = 0;

            try
            {

                
                GateUserReader gd = new GateUserReader();
                List<GateUserBag> removedUsers = new List<GateUserBag>(gd.GetRemovedUsers());

                // only use users with a generated username
                removedUsers = removedUsers.FindAll(delegate(GateUserBag _user) { 
                    // Keeps names of exactly 15 characters with a '.' at index 8 and the next '.'
                    // at index 13, which is the shape xxxxxxxx.xxxx.x.
                    return _user.Username.Length == 15 && _user.Username.IndexOf('.') == 8 &&  _user.Username.IndexOf('.',9) == 13; });


                // Counted before any sending, so the requeue decision below uses this count even
                // if sending the cleanup throws.
                iUserCount = removedUsers.Count;

                // The guid [username] does not change until 3 months have passed (see command)
                foreach (GateUserBag user in removedUsers)
                {
                    // Only the first matching user is handled per run; the rest wait for the
                    // requeued command.
                    iId = user.Id;
                    break;
                }

                if (iId != 0)
                {
                    GateUser gu = new GateUser();
                    gu.LoadByUsername(User.CMD_USERNAME);

                    // Cleanup commands go through a direct client connected as the session user
                    // and routed to the _BACKGROUND device owned by the CMD user.
                    Device dev = new Device();
                    dev.LoadByNameAndOwner("_BACKGROUND", gu);

                    WelmeRelClientDirect client = new WelmeRelClientDirect();
                    client.Connect(Session.CurrentSession.User as GateUser);

                    ROUTE route = new ROUTE("device", dev.ID.ToString(), "direct");

                    CleanupUserCmdBuilder cmd = new CleanupUserCmdBuilder(iId, route);
                    
                    client.CmdToServer(cmd);

                    client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Maintenance CleanupUser failed", ex);
            }
            #endregion Users

            #region MailContentCommands
            int iStep = 250;
            int iSleep = 10;

            
            DateTime dtCmdDateLimit = DateTime.UtcNow.AddMonths(-3);
            try
            {
                CmdQueueCleanupDAO dao = GateDAOFactory.GetDAOFactory().GetCmdQueueCleanupDAO();
                // Each call removes at most iStep commands older than dtCmdDateLimit. A full batch
                // means more may remain, so the loop pauses 10 ms and repeats. For example, 600
                // old commands give batches of 250, 250 and 100, and the loop stops after the
                // third.
                while (dao.RemoveCommandsByPeriod(dtCmdDateLimit, iStep) == iStep)
                {
                    Thread.Sleep(iSleep);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Maintenance CleanupCommands failed", ex);
            }
            #endregion MailContentCommands


            #region EventRules
            try
            {
                EventExpressionEvaluatorReader ex = new EventExpressionEvaluatorReader();
                List<int> rules = new List<int>(ex.GetRuleIdOfDeleted());

                GateUser gu = new GateUser();
                gu.LoadByUsername(User.CMD_USERNAME);

                Device dev = new Device();
                dev.LoadByNameAndOwner("_BACKGROUND", gu);

                WelmeRelClientDirect client = new WelmeRelClientDirect();
                client.Connect(Session.CurrentSession.User as GateUser);

                // One cleanup command is sent per deleted rule, all over the single connection
                // opened above.
                foreach (int ruleID in rules)
                {
                    ROUTE route = new ROUTE("device", dev.ID.ToString(), "direct");
                    CleanupEventRuleCmdBuilder cmd = new CleanupEventRuleCmdBuilder(ruleID, route);

                    client.CmdToServer(cmd);
                }

                client.Disconnect();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Maintenance CleanupEventRule failed", ex);
            }
            #endregion EventRules


            #region Applications
            try
            {
                // Applications are skipped in any run that picked a user, because iId is set
                // before sending, so even a failed user send skips them. They are handled once no
                // matching user is left.
                if (iId == 0)
                {  
                    ApplicationReader ar = new ApplicationReader();
                    List<int> apps = new List<int>(ar.GetRemovedIDs());

                    GateUser gu = new GateUser();
                    gu.LoadByUsername(User.CMD_USERNAME);

                    Device dev = new Device();
                    dev.LoadByNameAndOwner("_BACKGROUND", gu);

                    WelmeRelClientDirect client = new WelmeRelClientDirect();
                    client.Connect(Session.CurrentSession.User as GateUser);

                    foreach(int appID in apps)
                    {
                        ROUTE route = new ROUTE("device", dev.ID.ToString(), "direct");
                        CleanupApplicationCmdBuilder cmd = new CleanupApplicationCmdBuilder(appID, route);

                        client.CmdToServer(cmd);
                    }
                    
                    client.Disconnect();  
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Maintenance CleanupApplication failed", ex);
            }
            #endregion Applications
           
            m_nlog.Info("End background Maintenance Cleanup");
            

            // Always reque if more to do
            if (iUserCount > 1)
            {
                // Requeue only while more than one matching user was found, since this run handled
                // one of them. With exactly one, that user's cleanup was the last.
                m_RequeueCommand();
            }

            base.Commit();
        }

        private bool m_HasExceededExecutionTime()
        {
            // Measured from m_dtStarted, which on requeued runs is the first run's start, so the
            // 30-minute limit covers the whole chain.
            return (DateTime.UtcNow - m_dtStarted).TotalMinutes > MAX_EXECUTION_TIME_MINUTES;
        }

        private void m_RequeueCommand()
        {
            GateUser gu2 = new GateUser();
            gu2.LoadByUsername(User.CMD_USERNAME);

            Device dev2 = new Device();
            dev2.LoadByNameAndOwner("_BACKGROUND", gu2);


            GateUser su = new SystemUser();

            WelmeRelClientDirect client = new WelmeRelClientDirect();
            // Connects as a new SystemUser rather than as the session user that the cleanup
            // sections use.
            client.Connect(su);

            // Passing m_dtStarted makes the builder add the Started value, which DoProcessSentence
            // reads on the next run.
            MaintenanceCleanupCmdBuilder cmd = new MaintenanceCleanupCmdBuilder(
                    new Privitix.Nmea.ROUTE(
                    "device", dev2.ID.ToString(), "direct"), m_dtStarted);

            client.CmdToServer(cmd);

            client.Disconnect();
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
                return QueueExecuteMode.ForceAsync;
            }
        }

        // Name
        public override string Name
        {
            get { return "_MaintenanceCleanup"; }

        }

        // Namespace
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
        

        private Logger m_nlog = LogManager.GetLogger("MaintenanceService");

        private DateTime m_dtStarted = DateTime.MinValue;

        /// <summary>
        /// Limit in minutes for a whole requeued chain. It is checked only at the start of Commit,
        /// so a single run can still go past it.
        /// </summary>
        static readonly double MAX_EXECUTION_TIME_MINUTES = 30.0f;

        #endregion ICmdExe Members
    }
}
