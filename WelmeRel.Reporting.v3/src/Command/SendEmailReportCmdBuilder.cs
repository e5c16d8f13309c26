/*
 * Builds a "_SendEmailReport" command routed to a device by email under the current session's
 * application. It carries the log, subject, temporary file path, MIME type, report and recipient
 * as named values.
 */
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.Command
{
    public class SendEmailReportCmdBuilder : FRCMD
    {
        public SendEmailReportCmdBuilder(
            int iLogID,
            int iDeviceID,
            string strSubject,
            string strTmpFile,
            string strAttachmentMimeType,
            string strAttachmentFileExtension,
            int iReportID,
            int iReportRecipientID) : base(null, "_SendEmailReport", ParameterType.Nmea, 0, null)
        {
            // The application ID is read from Session.CurrentSession when the builder is
            // constructed.
            SetRoute(new ROUTE("device", iDeviceID.ToString(), "email", Session.CurrentSession.ApplicationID));

            AddSentence(new FRVAL("LogID", iLogID));
            AddSentence(new FRVAL("Subject", strSubject));
            AddSentence(new FRVAL("TmpFilePath", strTmpFile));
            AddSentence(new FRVAL("MimeType", strAttachmentMimeType));
            AddSentence(new FRVAL("ReportID", iReportID));
            AddSentence(new FRVAL("RecipientID", iReportRecipientID));
            // A null extension leaves FileExt out entirely, while an empty string is still sent as
            // a value.
            if (strAttachmentFileExtension != null)
                AddSentence(new FRVAL("FileExt", strAttachmentFileExtension));
        }
    }
}
