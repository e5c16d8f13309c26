using System;
using Privitix.Nmea;
using Ionic.Zip;
using WelmeRel.Online.Net;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online.MessageLimitations;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Notification.Command;
using WelmeRel.Online.Net.Email;
using NLog;
using Privitix.Directory;

namespace WelmeRel.Online.Notification.Email.Command
{
    /// <summary>
    /// Processes and executes an email command 
    /// </summary>
    [Loadable( Installable=true, Description=
	"Sends an Email." )]
    public class EmailNotificationCmdExe : NotificationCmdExe
    {
        /// <summary>
        /// Defaults stand when a sentence is absent: an empty subject, plain text, and no newline
        /// replacement.
        /// </summary>
        private string m_strSubject = String.Empty;
        private bool m_bIsHtml = false;
        private bool m_bReplace = false;
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Parse the command specific sentences

            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);

                switch (frval.Name.ToLowerInvariant())
                {
                    case "subject":
                        m_strSubject = frval.Value;
                        break;
                    case "ishtml":
                        // Any value except "0" counts as true.
                        m_bIsHtml = frval.Value != "0";
                        break;
                    case "replacenewlinechar":
                        m_bReplace = frval.Value != "0";
                        break;
                    default:
                        // Get the template variables (and other sentences) in the baseclass:
                        base.DoProcessSentence(sentence);
                        break;
                }
            }
        }

        public override void Execute(NmeaConnection outConn, string strNotification)
        {
            // Quota checks run before the message is sent, so the abort calls can stop a blocked
            // send.
            CheckEmailLimitations();

            EmailConnection emailConn = outConn as EmailConnection;
            if (emailConn == null)
            {
                throw new GateCmdException(string.Format("Email cannot be sent over connection = {0}", outConn));
            }
            if(m_bReplace) 
            {
                // Turns newlines into HTML line breaks; only this flag does it, regardless of
                // m_bIsHtml.
                strNotification = strNotification.Replace("\n", "<br>");
            }
            emailConn.EmailToDevice(new EmailMessage(null, OutgoingDevice.Email, m_strSubject, strNotification, m_bIsHtml));
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get
            {
                // When executing an email the command should be added to the queue to be executed by the EmailIncomingQueueProcessor:

                return QueueExecuteMode.ForceAsync;
            }
        }

        public override string Name
        {
            get
            {
                return "_EmailNotification";
            }
        }

        /// <summary>
        /// Get the namespace of the command. Commands only process sentences with the same namespace or sentences without namespace (FRVAL).
        /// </summary>

        public override string Namespace
        {
            get
            {
                return "Plain";
            }
        }
        /// <summary>
        /// Enforces the hourly per-user limit and the daily or monthly per-application limit, then
        /// counts this email in the application's daily history.
        /// </summary>
        protected void CheckEmailLimitations()
        {
            int appId = Session.CurrentSession.ApplicationID;
            ApplicationQuotaManager manager = new ApplicationQuotaManager(SpamBlockMessageType.Email, appId);
            manager.GetSettings();
            
            // Send email if either quota limitation is exceeded or
            // if notification for either quota limitation has not been sent today.
            DateTime today = DateTime.Today.ToUniversalTime();
            
            // Quota limitations should be checked first, to be sure to only send
            // notification when the user is actually blocked.
            if(this.Outgoing && manager.MessageLimit != 0)
            {
                // Per-user window is the rolling last hour, e.g. at 14:20 UTC it counts commands
                // queued since 13:20.
                DateTime firstTime = DateTime.UtcNow.AddHours(-1);
                CmdQueueItemReader cmdQueueReader = new CmdQueueItemReader();
                var username = this.ClientUserID;   // Inherited from IncomingCommand
                // With a limit of 10 and 11 queued commands, including this one, count is 10 and
                // the user is blocked.
                int count = cmdQueueReader.GetQueueItemCount(username, Name, firstTime) - 1; // The current command has already been added to the queue.
                if (manager.MessageLimit <= count)
                {
                    GateUser user = new GateUser();
                    user.LoadByID(username);
                    manager.AbortSpamMessageExecution(SpamBlockMessageType.Email,
                        new SpamBlockTarget(username, user.Email), count, firstTime);
                }
            }
            
            // It doesn't matter if quota limitation check was done before or if a spam block exists; 
            // The command should only be executed if the quota limitation
            // of the same timespan hasn't been exceeded:
            if (this.Outgoing && manager.ApplicationMessageLimit != 0)
            {
                DateTime firstTime;
                if (manager.ApplicationQuotaReset == QuotaLimitPeriod.Daily)
                {
                    firstTime = today;
                }
                else // Monthly:
                {
                    // First day of the current local month at midnight, converted to UTC; e.g. on
                    // the 17th it goes back 16 days.
                    firstTime = DateTime.Today.AddDays(1 - DateTime.Today.Day).ToUniversalTime();
                }

                QuotaHistoryReader reader = new QuotaHistoryReader();
                // Counts only history rows at or after the window start, so a limit of 0 means
                // unlimited because of the check above.
                int count = reader.GetSentCount(appId, SpamBlockMessageType.Email, firstTime); 
                if (manager.ApplicationMessageLimit <= count)
                {
                    manager.AbortApplicationMessageExecution(count, firstTime);
                }
            }

            // Notification should be logged regardless of whether the notification
            // is blocked by the quota limitation.
            if (appId > 0)
            {
                QuotaHistoryWriter qh = new QuotaHistoryWriter();
                // Each application has one history row per day and email type; it is created when
                // the day's first email is sent.
                qh.LoadByAppTypeTimestamp(appId, SpamBlockMessageType.Email, today);
                if (qh.IsNew)
                {
                    qh.ApplicationID = appId;
                    qh.Timestamp = today;
                    qh.Count = 1;
                    qh.MessageType = SpamBlockMessageType.Email;
                    qh.NotificationSent = false;
                }
                else
                {
                    qh.Count++;
                    // Reset so that a quota notification for today can be sent again after this
                    // new count.
                    qh.NotificationSent = false;
                }
                qh.Update();
            }
            else
            {
                // Sessions without an application are not counted toward any application quota.
                m_nlog.Info("Email notification is not logged; The session has no application.");
            }
        }
    }
}
