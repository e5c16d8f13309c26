/*
 * Sends a quota-exceeded email for one application. DoProcessSentence reads named FRVAL sentences
 * into fields, and Commit later uses those fields to build an HTML subject and body for either the
 * processing or the rendering case. It sends the message through a PlainEmailConnection opened
 * with the same address the message goes to. The processing case looks up the data provider and
 * the application's reports to name the affected ones, while the rendering case names a single
 * report. Times are shown in the application's locale through m_LocalizeDateTime, and any error
 * during Commit leaves as QueueFatalError.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;

using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Email;
using WelmeRel.Reporting.v3.Provider;

namespace WelmeRel.Reporting.v3.Command
{
    using NLog;

    /// <summary>
    /// Queued command that emails one address when an application exceeds its report processing or
    /// rendering limit; its fields are filled from FRVAL sentences before Commit runs.
    /// </summary>
    [Loadable(Installable = true, Description = "Sends an email when the report quota is exceeded.")]
    internal class ReportQuotaNotificationCmdExe : OutgoingCmd
    {
        /// <summary>
        /// These hold the application, the provider used in processing notices and the limit in
        /// seconds; a field whose sentence never arrives stays 0.
        /// </summary>
        private int m_iApplicationID;
        private int m_iLimit;
        private int m_iProviderID;
        private string m_strEmail;
        /// <summary>
        /// Collects IDs from every ReportIDs sentence and is never cleared, so two such sentences
        /// add to one list.
        /// </summary>
        private List<int> m_listReportIDs = new List<int>();

        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Selects which body Commit builds; the field stays Processing (0) when no
        /// NotificationType sentence arrives.
        /// </summary>
        public enum NotificationType
        {
            Processing = 0,
            Rendering = 1
        }

        /// <summary>
        /// The report named in a rendering notice, the type chosen above, and the UTC time of the
        /// violation; m_dtWhen stays DateTime.MinValue if no When sentence is sent.
        /// </summary>
        private int m_iReportID;
        private NotificationType m_notificationType;
        private DateTime m_dtWhen;

        /// <summary>
        /// Each FRVAL is matched by name; other sentences and unlisted names are ignored, and a
        /// repeated name overwrites the earlier value, except ReportIDs, which appends.
        /// </summary>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if ((FRVAL.IsFRVAL(sentence)))
            {
                FRVAL frval = new FRVAL(sentence);
                if (frval.IsName("NotificationType"))
                {
                    // Enum.Parse throws on an unknown name, unlike the numeric fields below, which
                    // only log and keep their previous value.
                    m_notificationType = (NotificationType)Enum.Parse(typeof(NotificationType), frval.Value);
                }
                else if (frval.IsName("Email"))
                {
                    m_strEmail = frval.Value;
                }
                else if (frval.IsName("ApplicationID"))
                {
                    // On failure int.TryParse writes 0 into the out field before the error is
                    // logged, and the same holds for Limit, ProviderID and ReportID below.
                    if (!int.TryParse(frval.Value, out m_iApplicationID))
                        m_nlog.Error("Failed to parse AppID {0}", frval.Value);
                }
                else if (frval.IsName("Limit"))
                {
                    if (!int.TryParse(frval.Value, out m_iLimit))
                        m_nlog.Error("Failed to parse Limit {0}", frval.Value);
                }
                else if (frval.IsName("ProviderID"))
                {
                    if (!int.TryParse(frval.Value, out m_iProviderID))
                        m_nlog.Error("Failed to parse ProviderID {0}", frval.Value);
                }
                else if (frval.IsName("ReportIDs"))
                {
                    // Segments are not trimmed, but int.TryParse with its default style accepts
                    // surrounding spaces, so "3, 5" still yields 3 and 5.
                    string strReportIDs = frval.Value;
                    if (!string.IsNullOrEmpty(strReportIDs))
                    {
                        // A segment that fails to parse is logged and still added as 0, so "3,x,5"
                        // yields IDs 3, 0 and 5.
                        foreach (string strReportID in strReportIDs.Split(','))
                        {
                            int iReportID;
                            if (!int.TryParse(strReportID, out iReportID))
                                m_nlog.Error("Failed to parse ReportID {0}", strReportID);
                            m_listReportIDs.Add(iReportID);
                        }
                    }
                }
                else if (frval.IsName("ReportID"))
                {
                    if (!int.TryParse(frval.Value, out m_iReportID))
                        m_nlog.Error("Failed to parse ReportID {0}", frval.Value);
                }
                else if (frval.IsName("When"))
                {
                    // The value is treated as UTC later, when it is converted to the application's
                    // local time zone.
                    m_dtWhen = (DateTime)FRVAL.ToValue(frval.Value, typeof(DateTime));
                }
            }
        }
        /// <summary>
        /// Any failure other than QueueFatalError is wrapped as QueueFatalError, so base.Commit
        /// only runs after the email has been sent.
        /// </summary>
        public override void Commit()
        {
            try
            {
                PlainEmailConnection plainEmailConnection = new PlainEmailConnection(m_strEmail);
                // Loaded before the branch because both bodies use the application name, and
                // m_LocalizeDateTime uses its ID to find the locale.
                Application application = (Application)BOItem.CreateBoItem("applications", "application_id", m_iApplicationID);

                string subject = null;
                string message = null;

                // Enum.Parse also accepts a numeric string, so a value such as "7" gets past
                // sentence processing and reaches the else branch, whose InvalidOperationException
                // the catch turns into QueueFatalError.
                if (m_notificationType == NotificationType.Processing)
                {
                    ReportDataProvider provider = (ReportDataProvider)BOItem.CreateBoItem("reportv3_data_provider", "report_data_provider_id", m_iProviderID);
                    List<Report> reports = new List<Report>(new ReportReader().GetByApplication(m_iApplicationID));
                    // Only IDs that belong to this application produce names; IDs with no matching
                    // report are dropped silently.
                    string[] reportNames = reports.FindAll(report => m_listReportIDs.Contains(report.ID)).ConvertAll(report => report.Name).ToArray();
                    string affectedReports = string.Join(", ", reportNames);

                    subject = string.Format("Application {0} report processing quota exceeded", application.Name);
                    // The limit is taken as seconds and shown in hours with at most one decimal:
                    // 5400 gives "1.5", 3600 gives "1", and 100 gives "0".
                    message = "<p>Application " + application.Name + "(ID: " + m_iApplicationID + ") has exceeded the report processing limit.</p>" +
                        "<b>Host:</b> " + ServerHostname.GetServerHostname() + "<br />" +
                        "<b>Limit:</b> " + string.Format("{0:0.#}", TimeSpan.FromSeconds(m_iLimit).TotalHours) + " hour(s) " + "<br />" +
                        "<b>Provider:</b> " + provider.Name + " <br /> " +
                        "<b>Time:</b> " + m_LocalizeDateTime(m_dtWhen, application) + " <br /> " +
                        "<b>Affected reports:</b> " + affectedReports + " <br /> ";
                }
                else if (m_notificationType == NotificationType.Rendering)
                {
                    String reportName = "";
                    // A missing report leaves the name empty instead of stopping the notification.
                    Report report = new ReportReader().GetById(m_iReportID);
                    if (report != null)
                    {
                        reportName = report.Name;
                    }

                    subject = string.Format("Application {0} report rendering quota exceeded", application.Name);
                    // Here the limit is shown in minutes with at most one decimal: 90 seconds
                    // gives "1.5", 30 gives "0.5".
                    message = "<p>Application " + application.Name + "(ID: " + m_iApplicationID + ") has exceeded the report rendering limit.</p>" +
                        "<b>Host:</b> " + ServerHostname.GetServerHostname() + "<br />" +
                        "<b>Limit:</b> " + string.Format("{0:0.#}", TimeSpan.FromSeconds(m_iLimit).TotalMinutes) + " minutes " + "<br />" +
                        "<b>Report:</b> " + reportName + " <br /> " +
                        "<b>Time:</b> " + m_LocalizeDateTime(m_dtWhen, application) + " <br /> ";
                }
                else
                {
                    throw new InvalidOperationException("Unknown notification type: " + m_notificationType);
                }

                // The progress update below runs only if this send returns without throwing.
                plainEmailConnection.SendEmail(new EmailMessage(null, m_strEmail, subject, message, true));
                // Progress is reported as one step of one, with the type lowercased, for example
                // "Report rendering quota violation delivered for Application ...".
                UpdateProgress(1, 1, string.Format("Report {0} quota violation delivered for Application {1} ({2})", m_notificationType.ToString().ToLower(), application.Name, m_iApplicationID), "Completed");
            }
            catch (QueueFatalError)
            {
                // Rethrown unchanged so it is not wrapped a second time by the general catch.
                throw;
            }
            catch (Exception ex)
            {
                throw new QueueFatalError(string.Format("Error when sending email to address '{0}'", m_strEmail), ex);
            }
            base.Commit();
        }

        /// <summary>
        /// Formats a UTC time in the application's locale and appends the zone name, or " UTC" when
        /// the locale has no time zone.
        /// </summary>
        private string m_LocalizeDateTime(DateTime dtUtc, Application app)
        {

            // The locale is looked up by application ID on every call.
            Locale l = LocaleFactory.CreateLocale(app.ID);
            Privitix.Localization.TimeZone timeZone = l.TimeZone;
            System.Globalization.CultureInfo cultureInfo = l.CultureInfo;
            if (timeZone != null)
            {
                // The local time is printed with the culture's default date and time pattern,
                // followed by the zone's name.
                DateTime local = timeZone.ToLocalTime(dtUtc);
                return local.ToString(cultureInfo) + " " + timeZone.Name;
            }
            // Without a time zone the value is printed unconverted, with " UTC" appended.
            return dtUtc.ToString(cultureInfo) + " UTC";
        }

        /// <summary>
        /// Begin and Rollback do nothing, so all work and its failure handling live in Commit.
        /// </summary>
        public override void Begin()
        {
        }
        public override void Rollback()
        {
        }
        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceAsync; }
        }
        public override string Name
        {
            get { return "_ReportQuotaNotification"; }
        }
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
        public override bool RequiresAck
        {
            get { return false; }
        }
    }
}
