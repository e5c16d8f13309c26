/*
 * Emails a rendered report file from disk and records the result. DoProcessSentence fills the
 * subject, file path, MIME type, extension, job log ID and recipient ID from FRVAL sentences,
 * loading a recipient status writer when the ID is positive. Commit first loads the JobHandle,
 * then reads the file and sends it to OutgoingDevice.Email over the outgoing EmailConnection,
 * either as an HTML body or as an attachment. Success writes "ok" delivery info and the Completed
 * status; failures write the error to both places before rethrowing, and OnPermanentFailure sets
 * the PermanentFailure status.
 */
using System;
using System.IO;
using System.Text;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Mail;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;

using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net.Email;
using WelmeRel.Reporting.v3.Job;
using WelmeRel.Reporting.v3.ScheduledReportProgress;

using NLog;

namespace WelmeRel.Reporting.v3.Command
{
    /// <summary>
    /// Emails a rendered report file to the outgoing device and records delivery on both the job
    /// log and the recipient status.
    /// </summary>
    [Loadable(Installable = true, Description = "Send report to user through email")]
    public class SendEmailReportCmdExe : OutgoingSystemCmd
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private string m_strSubject;
        private string m_strTmpFile;
        private string m_strMime;
        private string m_strFileExt;
        private int m_iLogID;
        private int m_iRecipientID;
        /// <summary>
        /// Loaded during sentence processing, before Commit; every status write goes through
        /// m_setScheduledReportStatus, which skips the write while this is null.
        /// </summary>
        private ScheduledReportRecipientWriter m_rrWriter;
        private ReportStatusManager m_statusManager = new ReportStatusManager();

        /// <summary>
        /// Begin and Rollback do nothing; all sending and status recording happen in Commit.
        /// </summary>
        public override void Begin()
        {

        }
        public override void Rollback()
        {

        }

        /// <summary>
        /// Records PermanentFailure with the given description; as with every status write, an
        /// error here is only logged.
        /// </summary>
        public override void OnPermanentFailure(string strErrorDesc)
        {
            m_setScheduledReportStatus(ScheduledReportRecipientState.PermanentFailure, strErrorDesc);
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);
                if (frval.IsName("LogID"))
                {
                    // A missing or unparsable LogID leaves 0 in the field, which Commit then
                    // passes to JobHandle.Get.
                    int.TryParse(frval.Value, out m_iLogID);
                }
                else if (frval.IsName("Subject"))
                {
                    m_strSubject = frval.Value;
                }
                else if (frval.IsName("TmpFilePath"))
                {
                    m_strTmpFile = frval.Value;
                }
                else if (frval.IsName("MimeType"))
                {
                    m_strMime = frval.Value;
                }
                else if (frval.IsName("FileExt"))
                {
                    m_strFileExt = frval.Value;
                }
                else if (frval.IsName("RecipientID"))
                {
                    // A recipient status writer exists only for a positive ID; without one, status
                    // updates are skipped.
                    if (int.TryParse(frval.Value, out m_iRecipientID) && m_iRecipientID > 0)
                    {
                        m_rrWriter = new ScheduledReportRecipientWriter();
                        m_rrWriter.LoadByID(m_iRecipientID);
                    }
                }
            }
        }
        public override void Commit()
        {
            JobHandle jobHandle = null;
            try
            {
                // JobHandle must be loaded first, because the failure path below writes the error
                // to it.
                jobHandle = JobHandle.Get(m_iLogID);
            }
            catch (NotFoundException)
            {
                // The recipient status is not updated on this path, since the try that records
                // failures has not been entered yet.
                throw new QueueFatalError("Missing JobHandle ID: " + m_iLogID + " Abort command");
            }

            try
            {
                // A connection of another type raises GateCmdException, which the catch below
                // still records as an emailing failure.
                EmailConnection emailClient = OutgoingConnection as EmailConnection;
                if (emailClient == null)
                {
                    throw new GateCmdException(string.Format("Email cannot be sent over connection = {0}", OutgoingConnection));
                }

                // Read the rendered report
                if (!File.Exists(m_strTmpFile))
                {
                    // Thrown inside the try, so it is also recorded on the job log and the
                    // recipient before leaving Commit.
                    throw new QueueFatalError(string.Format("Rendered report data was not found at path: {0}", m_strTmpFile));
                }

                byte[] byteAttachment = null;
                try
                {
                    byteAttachment = File.ReadAllBytes(m_strTmpFile);
                }
                catch (Exception ex)
                {
                    m_nlog.Error(string.Format("Failed to load report data at path: {0}", m_strTmpFile), ex);
                    throw new QueueFatalError(string.Format("Failed to load report data at path: {0}", m_strTmpFile), ex);
                }

                // Send the email
                bool isBody = (m_strMime != null && m_strMime.Contains("text/html"));
                // Exactly one of strBody and attachment is filled: a MIME type containing
                // "text/html" gives a body and no attachment, while any other type, null included,
                // gives an empty body and an attachment.
                string strBody = string.Empty;
                EmailAttachment attachment = null;

                // When using HTML format as mime type, we want to use the attachment as email body.
                if (isBody)
                {
                    // The file bytes are decoded as UTF-8 text.
                    strBody = System.Text.Encoding.UTF8.GetString(byteAttachment);
                }
                else
                {
                    // The file name is the subject plus the extension: "Sales" and "pdf" give
                    // "Sales.pdf", and a null extension gives "Sales." because concatenation
                    // treats null as empty.
                    attachment = new EmailAttachment(byteAttachment, m_strMime, m_strSubject + "." + m_strFileExt);
                }

                // The recipient is the outgoing device's email address, not an address carried in
                // the command.
                emailClient.EmailToDevice(
                    new EmailMessage(
                        null,
                        OutgoingDevice.Email,
                        m_strSubject,
                        strBody,
                        isBody,
                        attachment));

                // Update the schedule report log
                jobHandle.UpdateDeliveryInfo(OutgoingConnection.GateUser.ID, DateTime.UtcNow, "ok");
                // Completed is set only after both the send and the delivery info update have
                // succeeded.
                m_setScheduledReportStatus(ScheduledReportRecipientState.Completed);
            }
            catch (Exception ex)
            {
                m_nlog.Error("Failed to send email report. LogID: {0},  Subject: {1}, FilePath: {2}, MimeType: {3}", m_iLogID, m_strSubject, m_strTmpFile, m_strMime);
                // Every failure, including QueueFatalError, is recorded on both the job log and
                // the recipient before it is rethrown.
                jobHandle.SetError(ex.Message);
                // Delivery info is written as "error: " plus the message, the counterpart of "ok"
                // on success.
                jobHandle.UpdateDeliveryInfo(OutgoingConnection.GateUser.ID, DateTime.UtcNow, "error: " + ex.Message);
                m_setScheduledReportStatus(ScheduledReportRecipientState.EmailingFailure, ex.Message);
                throw ex;
            }
            // Reached only when the send and the success bookkeeping completed without an
            // exception.
            base.Commit();
        }
        public override string Name
        {
            get { return "_SendEmailReport"; }
        }
        public override string Namespace
        {
            get { return "Plain"; }
        }
        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceAsync; }
        }
        public override bool RequiresAck
        {
            get { return false; }
        }

        /// <summary>
        /// Overload for states that carry no error text; it passes an empty message.
        /// </summary>
        private void m_setScheduledReportStatus(ScheduledReportRecipientState state)
        {
            m_setScheduledReportStatus(state, string.Empty);
        }

        /// <summary>
        /// Status errors are only logged, so recording a status never hides the original send
        /// result.
        /// </summary>
        private void m_setScheduledReportStatus(ScheduledReportRecipientState state, string strErrorMessage)
        {
            try
            {
                if (m_rrWriter != null)
                    m_statusManager.SetStatus(m_rrWriter, state, strErrorMessage);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(string.Format("Failed to set ScheduledreportStatus. Status: {0}, Error: {1}", state, strErrorMessage), ex);
            }
        }
    }
}
