/*
 * Mails an HTML alert to a subscriber when a message delivery limit is exceeded. The details
 * arrive as FRVAL name/value sentences, which DoProcessSentence copies into fields. Commit builds
 * the mail from those fields, sends it, reports progress, and only then calls the base commit. The
 * command runs synchronously and needs no acknowledgement. Load and Upgrade rewrite the namespace
 * of its stored command row when the previous version is at or below a set version.
 */
namespace WelmeRel.Online.MessageLimitations.Command
{
    using System;
    using System.Globalization;
    using Privitix.DAO;
    using Privitix.Message;
    using Privitix.Nmea;
    using Privitix.Reflection;
    using Privitix.Serialization;
    using WelmeRel.Online.Command.Outgoing;
    using WelmeRel.Online.Net.Email;
    using WelmeRel.Online.Net;
    using Privitix.Localization;
    using NLog;

    /// <summary>
    /// Send email Command.
    /// Not meant for end-user.
    /// </summary>
    [Loadable(Installable = true, Description = "Sends an email when message limit is exceeded.")]
    public class SpamBlockNotificationCmdExe : OutgoingSystemCmd
    {
        /// <summary>
        /// Logg for storing exceptions and other info.
        /// </summary>
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled only from the incoming sentences; any value not supplied keeps its default, so
        /// the mail then shows empty text, 0 or DateTime.MinValue.
        /// </summary>
        private string m_strSubscriberEmail;
        private string m_strMsgType;
        private string m_strTargetAddress;
        private int m_iMessageLimit;
        private int m_iDeliveredMessageCount;
        private DateTime m_dtSince;

        /// <inheritdoc/>
        protected override void DoProcessSentence(Sentence sentence)
        {
            // Sentences that are not FRVAL, and names not listed below, are ignored; names match
            // case-insensitively, so MessageLimit and messagelimit both set the limit.
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);
                switch (frval.Name.ToLowerInvariant())
                {
                    case "subscriberemail":
                        m_strSubscriberEmail = frval.Value;
                        break;
                    case "messagetype":
                        m_strMsgType = frval.Value;
                        break;
                    case "targetaddress":
                        m_strTargetAddress = frval.Value;
                        break;
                    case "messagelimit":
                        // A value that does not parse leaves 0, as TryParse resets its output on
                        // failure.
                        int.TryParse(frval.Value, out m_iMessageLimit);
                        break;
                    case "deliveredmessagecount":
                        int.TryParse(frval.Value, out m_iDeliveredMessageCount);
                        break;
                    case "datetimesince":
                        // An unparsable date leaves DateTime.MinValue; parsing follows the current
                        // culture's date rules.
                        DateTime.TryParse(frval.Value, out m_dtSince);
                        break;
                }
            }
        }

        /// <summary>
        /// Sends an email from a transaction perspective
        /// </summary>
        public override void Commit()
        {
            try
            {
                PlainEmailConnection emailConn = new PlainEmailConnection(m_strSubscriberEmail);
                string strSubject = string.Format(CultureInfo.CurrentCulture, "WelmeRel Spam Blocker Alert: {0} limit exceeded", m_strMsgType);
                string strMsg = "<p>Attempt to exceed the message limit.</p>" +
                                "<b>Host:</b> " + ServerHostname.GetServerHostname() + "<br />" +
                                "<b>Message Type:</b> " + m_strMsgType + "<br />" +
                                "<b>Target:</b> " + m_strTargetAddress + "<br />" +
                                "<b>Limit:</b> " + m_iMessageLimit + " message(s) per hour<br />" +
                                "<b>Delivered:</b> " + m_iDeliveredMessageCount + " messages since " + m_LocalizeDateTime(m_dtSince) + "<br />" +
                                "<p>Read more about <a href='http://forum.vendor.example/topic.asp?TOPIC_ID=17233' target='blank'>WelmeRel Spam Blocker</a></p>";

                emailConn.SendEmail(new EmailMessage(null, m_strSubscriberEmail, strSubject, strMsg, true));
                UpdateProgress(1, 1, string.Format(CultureInfo.CurrentCulture, "Notification for blocking {0} delivery to '{1}'", m_strMsgType, m_strTargetAddress), "Completed");
            }
            catch (QueueFatalError)
            {
                // QueueFatalError passes through untouched, and any other exception is wrapped in
                // one naming the subscriber address; in both cases base.Commit is not reached.
                throw;
            }
            catch (Exception ex)
            {
                throw new QueueFatalError(string.Format(CultureInfo.CurrentCulture, "Error when sending email to address '{0}'", m_strSubscriberEmail), ex);
            }
            base.Commit();
        }

        /// <summary>
        /// Shows the UTC time in the server locale's time zone followed by the zone name; without a
        /// time zone it falls back to the plain DateTime text.
        /// </summary>
        private string m_LocalizeDateTime(DateTime dtUtc)
        {
            Locale locale = LocaleFactory.CreateLocale();
            Privitix.Localization.TimeZone gateServerTmz = locale.TimeZone;
            CultureInfo culture = locale.CultureInfo;
            if (gateServerTmz != null)
            {
                return gateServerTmz.ToLocalTime(dtUtc).ToString(culture) + " " + gateServerTmz.Name;
            }
            else
            {
                return dtUtc.ToString();
            }
        }

        /// <summary>
        /// Nothing to do...
        /// </summary>
        public override void Begin()
        {
        }

        /// <summary>
        /// Nothing to do...
        /// </summary>
        public override void Rollback()
        {
        }

        ///<inheritdoc />
        public override QueueExecuteMode QueueExecuteMode
        {
            get
            {
                // Runs at once, never queued (SpamBlockManager writes the notice history when the
                // command returns).
                return QueueExecuteMode.ForceSync;
            }
        }

        ///<inheritdoc />
        public override string Name
        {
            get { return "_SpamBlockNotification"; }
        }

        ///<inheritdoc />
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        ///<inheritdoc />
        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        ///<inheritdoc />
        public override void Load(LoadableType typeInfo)
        {
            // OldVersion must parse as a version string, or the Version constructor throws; for
            // older installs the stored row's namespace is updated before the base load.
            if (new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 1380))
            {
                new UpgradeDAO().Upgrade_4_0_0_1380();
            }

            base.Load(typeInfo);
        }

        ///<inheritdoc />
        public override void Upgrade(LoadableType typeInfo)
        {
            // Same migration as Load, so whichever path runs updates the row; running it twice
            // only rewrites the same namespace.
            if (new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 1380))
            {
                new UpgradeDAO().Upgrade_4_0_0_1380();
            }

            base.Upgrade(typeInfo);
        }

        /// <summary>
        /// Handles updating gate_command
        /// </summary>
        private class UpgradeDAO : DAOBase
        {
            /// <summary>
            /// Ctor.
            /// </summary>
            public UpgradeDAO()
                : base(null)
            {
            }

            /// <summary>
            /// Sets the namespace of the stored command.
            /// </summary>
            public void Upgrade_4_0_0_1380()
            {
                // Matches rows by the value Name returns and sets the value Namespace returns, so
                // the two properties and this statement must change together.
                ExecuteNonQuery("UPDATE gate_command SET namespace = 'WelmeRel' WHERE name = '_SpamBlockNotification'");
            }
        }
    }
}
