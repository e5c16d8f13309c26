using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    /// <summary>
    /// Reads scheduled runs (with report, definition and application names) and their recipients
    /// (with the user's name and e-mail).
    /// </summary>
    public class ScheduledReportReaderDAOSQL : DAOReaderBase
    {
        /// <summary>
        /// The LEFT JOINs keep a status even when its report, definition or application row is
        /// missing.
        /// </summary>
        private const string STATUS_SELECT =
            "SELECT s.*, r.name AS report_name, rd.name AS report_definition_name, a.name AS application_name, a.deleted AS application_deleted " +
            "FROM reportv3_scheduled_report_status s " +
            "LEFT JOIN reportv3_report r ON r.report_id = s.report_id " +
            "LEFT JOIN reportv3_report_definition rd ON rd.report_definition_id = r.report_definition_id " +
            "LEFT JOIN applications a ON a.application_id = r.application_id ";

        /// <summary>
        /// The LEFT JOIN keeps a recipient whose user row is missing.
        /// </summary>
        private const string RECIPIENT_SELECT =
            "SELECT sr.*, u.email AS email, u.name AS user_name " +
            "FROM reportv3_scheduled_report_recipient sr LEFT JOIN users u ON u.user_id = sr.user_id ";

        /// <summary>
        /// Each public method sets the SQL here before Execute reads it back through GetSqlCommand,
        /// so calls on one instance must not overlap.
        /// </summary>
        private string m_strSQL;

        /// <summary>
        /// Runs scheduled for a time in the range; application ID 0 means every application.
        /// </summary>
        public IEnumerable<ScheduledReportStatusBag> GetByApplication(int iAppID, DateTime dtMin, DateTime dtMax)
        {
            // Both ends of the range are included. With iAppID 0 the condition and its value are
            // both left out, which keeps placeholders and values matched. With a filter, a status
            // that has no report row is not returned.
            m_strSQL = STATUS_SELECT + "WHERE s.scheduled_for >= ? AND s.scheduled_for <= ?" + (iAppID > 0 ? " AND r.application_id = ?" : "") + " ORDER BY s.scheduled_for DESC";
            object[] arrValues = iAppID > 0 ? new object[] { dtMin, dtMax, iAppID } : new object[] { dtMin, dtMax };
            return m_ReadStatuses(arrValues);
        }

        public ScheduledReportStatusBag GetByID(int iID)
        {
            m_strSQL = STATUS_SELECT + "WHERE s.scheduled_report_status_id = ?";
            // Only the first row is used; no row gives NotFoundException.
            foreach (ScheduledReportStatusBag bag in m_ReadStatuses(new object[] { iID }))
                return bag;
            throw new NotFoundException("Scheduled report status ID = " + iID + " does not exist");
        }

        public IEnumerable<ScheduledReportStatusBag> GetByReportID(int iReportID)
        {
            m_strSQL = STATUS_SELECT + "WHERE s.report_id = ? ORDER BY s.scheduled_for DESC";
            return m_ReadStatuses(new object[] { iReportID });
        }

        public IEnumerable<ScheduledReportRecipientBag> GetRecipientsForReportStatus(int iReportStatusID)
        {
            m_strSQL = RECIPIENT_SELECT + "WHERE sr.scheduled_report_status_id = ?";
            return m_ReadRecipients(new object[] { iReportStatusID });
        }

        public IEnumerable<ScheduledReportRecipientBag> GetRecipientsByIDs(IEnumerable<int> lstScheduledRecipientIDs)
        {
            List<int> lstIDs = new List<int>(lstScheduledRecipientIDs);
            // An empty list returns early, since IN () is not valid SQL.
            if (lstIDs.Count == 0)
                return new List<ScheduledReportRecipientBag>();
            // One ? per ID, e.g. IDs 4 and 9 give IN (?, ?).
            m_strSQL = RECIPIENT_SELECT + "WHERE sr.scheduled_report_recipient_id IN (" + string.Join(", ", lstIDs.ConvertAll(i => "?").ToArray()) + ")";
            return m_ReadRecipients(lstIDs.ConvertAll(i => (object)i).ToArray());
        }

        public ScheduledReportRecipientBag GetRecipientByID(int iScheduledRecipientID)
        {
            m_strSQL = RECIPIENT_SELECT + "WHERE sr.scheduled_report_recipient_id = ?";
            foreach (ScheduledReportRecipientBag bag in m_ReadRecipients(new object[] { iScheduledRecipientID }))
                return bag;
            throw new NotFoundException("Scheduled report recipient ID = " + iScheduledRecipientID + " does not exist");
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        private List<ScheduledReportStatusBag> m_ReadStatuses(object[] arrValues)
        {
            List<ScheduledReportStatusBag> lstBags = new List<ScheduledReportStatusBag>();
            foreach (IDataReader reader in Execute(arrValues))
            {
                ScheduledReportStatusBag bag = new ScheduledReportStatusBag();
                bag.ID = GetInteger(reader, "scheduled_report_status_id");
                bag.ReportID = GetInteger(reader, "report_id");
                bag.JobHandleID = GetInteger(reader, "job_handle_id");
                // The report_stage column is read into ReportState.
                bag.ReportState = (ScheduledReportState)GetInteger(reader, "report_stage");
                bag.ScheduledAt = GetUTCDateTime(reader, "scheduled_at");
                bag.ScheduledFor = GetUTCDateTime(reader, "scheduled_for");
                bag.PeriodStart = GetUTCDateTime(reader, "period_start");
                bag.PeriodEnd = GetUTCDateTime(reader, "period_end");
                bag.Transport = (ReportDeliveryTransport)GetInteger(reader, "transport");
                bag.ErrorMessage = GetString(reader, "error_message");
                bag.LastUpdated = GetUTCDateTime(reader, "last_updated");
                bag.ReportName = GetString(reader, "report_name");
                bag.ReportDefinitionName = GetString(reader, "report_definition_name");
                bag.ApplicationName = GetString(reader, "application_name");
                bag.ApplicationDeleted = GetBool(reader, "application_deleted");
                lstBags.Add(bag);
            }
            // Recipients are read only after every status row is read, each through a new reader,
            // so this instance's m_strSQL is left untouched. This costs one query per status.
            foreach (ScheduledReportStatusBag bag in lstBags)
            {
                bag.Recipients = new List<ScheduledReportRecipientBag>(new ScheduledReportReaderDAOSQL().GetRecipientsForReportStatus(bag.ID));
            }
            return lstBags;
        }

        private List<ScheduledReportRecipientBag> m_ReadRecipients(object[] arrValues)
        {
            List<ScheduledReportRecipientBag> lstBags = new List<ScheduledReportRecipientBag>();
            foreach (IDataReader reader in Execute(arrValues))
            {
                ScheduledReportRecipientBag bag = new ScheduledReportRecipientBag();
                bag.ID = GetInteger(reader, "scheduled_report_recipient_id");
                bag.ScheduledReportStatusID = GetInteger(reader, "scheduled_report_status_id");
                bag.UserID = GetInteger(reader, "user_id");
                bag.FilePath = GetString(reader, "file_path");
                bag.LastUpdated = GetUTCDateTime(reader, "last_updated");
                bag.RecipientState = (ScheduledReportRecipientState)GetInteger(reader, "recipient_state");
                bag.ErrorMessage = GetString(reader, "error_message");
                bag.Email = GetString(reader, "email");
                bag.Name = GetString(reader, "user_name");
                lstBags.Add(bag);
            }
            return lstBags;
        }
    }
}
