/*
 * Executes the "_QuotaExceededNotification" command. DoProcessSentence is called for the incoming
 * FRVAL sentences and stores each value in a field, then Commit formats an HTML email from those
 * fields and sends it to the subscriber address. Commit reads only what the sentences set, so they
 * must be processed first. The command runs synchronously and needs no acknowledgement, and any
 * send failure comes out as a QueueFatalError.
 */
using System;
using Privitix.Nmea;
using Privitix.DAO;
using System.Data.Common;
using Privitix.Directory;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net.Email;
using Privitix.Reflection;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.MessageLimitations.Command
{
    [LoadableAttribute(Installable = true, Description = "Sends an email when an application message quota is exceeded.")]
    public class QuotaExceededNotificationCmdExe : OutgoingCmd
    {
        /// <summary>
        /// These fields hold the values parsed from the command's sentences. A field whose sentence
        /// never arrives keeps its default: null for strings, 0 for numbers and DateTime.MinValue
        /// for the date.
        /// </summary>
        private string m_strSubscriberEmail;
        private string m_strMsgType;
        private string m_strApplicationName;
        private int m_iApplicationID;
        private int m_iMessageLimit;
        private int m_iDeliveredMessageCount;
        private DateTime m_dtSince;

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Sentences that are not FRVAL name/value pairs are skipped.
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);
                // The name is lowercased before matching, so "SubscriberEmail" and
                // "subscriberemail" both hit the same case. Names with no matching case have no
                // effect.
                switch (frval.Name.ToLowerInvariant())
                {
                    case "subscriberemail":
                        m_strSubscriberEmail = frval.Value;
                        break;
                    case "messagetype":
                        m_strMsgType = frval.Value;
                        break;
                    case "applicationname":
                        m_strApplicationName = frval.Value;
                        break;
                    case "applicationid":
                        // TryParse does not throw on bad input: text such as "abc" leaves the
                        // application ID at 0.
                        int.TryParse(frval.Value, out m_iApplicationID);
                        break;
                    case "messagelimit":
                        int.TryParse(frval.Value, out m_iMessageLimit);
                        break;
                    case "deliveredmessagecount":
                        int.TryParse(frval.Value, out m_iDeliveredMessageCount);
                        break;
                    case "datetimesince":
                        // If the date text does not parse, the field becomes DateTime.MinValue.
                        DateTime.TryParse(frval.Value, out m_dtSince);
                        break;
                }
            }
        }

        public override void Commit()
        {
            try
            {
                Online.Net.Email.PlainEmailConnection pec = new Online.Net.Email.PlainEmailConnection(m_strSubscriberEmail);
				string strSubject = String.Format("Application {0} {1} exceeded", m_strApplicationName, m_strMsgType);
				// The body is HTML, matching the true flag passed to EmailMessage below. The
				// since-time is shown in the application's own locale through m_LocalizeDateTime.
				string strTextBody = String.Format("<p>Application {0}(ID: {1}) attempted to exceed the message limit.</p><b>Host:</b> {2}<br /><b>Message Type:</b> {3}<br /><b>Limit:</b> {4} message(s) per hour<br /><b>Delivered:</b> {5} messages since {6}<br />",
			   m_strApplicationName,
			   m_iApplicationID, 
			   ServerHostname.GetServerHostname(),
			   m_strMsgType,
			   m_iMessageLimit,
			   m_iDeliveredMessageCount,
			   m_LocalizeDateTime(m_dtSince, m_iApplicationID));
                EmailMessage em = new EmailMessage(null, m_strSubscriberEmail, strSubject, strTextBody, true);
                pec.SendEmail(em);

                // Progress is reported as one of one steps only after SendEmail has returned.
                UpdateProgress(1, 1, String.Format("Notification for blocking {0} delivery to for Application {1} ({2})", m_strMsgType, m_strApplicationName, m_iApplicationID), "Completed");
            }
            catch (Exception ex)
            {
                // Any failure while building or sending the mail is rethrown as QueueFatalError
                // naming the address. base.Commit is then never reached.
                throw new Privitix.Message.QueueFatalError(String.Format("Error when sending email to address '{0}'", m_strSubscriberEmail), ex);
            }
            base.Commit();
        }

        public override void Begin()
        {
           //Needed to implement that function
        }

        public override void Rollback()
        {
           //Needed to implement that function
        }

        public override Privitix.Message.QueueExecuteMode QueueExecuteMode
        {
            // Runs at once, never queued (ApplicationQuotaManager marks the notice as sent when
            // the command returns).
            get { return Privitix.Message.QueueExecuteMode.ForceSync; }
        }

        public override string Name
        {
            get { return "_QuotaExceededNotification"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }


        /// <summary>
        /// Dont ack this message
        /// </summary>
        public override bool RequiresAck
        {
            get { return false; }
        }
        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Converts the UTC time to the application's locale time zone, formats it with the
        /// locale's culture and appends the zone name. If the locale has no time zone, it returns
        /// the plain DateTime text in the current culture instead.
        /// </summary>
        private string m_LocalizeDateTime(DateTime dtUtc, int iAppID)
        {
            Privitix.Localization.Locale locale = Privitix.Localization.LocaleFactory.CreateLocale(iAppID);
            Privitix.Localization.TimeZone timeZone = locale.TimeZone;
            System.Globalization.CultureInfo cultureInfo = locale.CultureInfo;
            if (timeZone != null)
                return timeZone.ToLocalTime(dtUtc).ToString(cultureInfo) + " " + timeZone.Name;
            else
                return dtUtc.ToString();
        }
    }
}
