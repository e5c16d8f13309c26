using System;
using Privitix.DAO;
using WelmeRel.Reporting.v3.ScheduledReportProgress;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    /// <summary>
    /// One row of reportv3_scheduled_report_status: a scheduled run of a report and its stage.
    /// </summary>
    public class ScheduledReportStatusWriterDAOSQL : DAOItem
    {
        private const string TABLE = "reportv3_scheduled_report_status";

        public ScheduledReportStatusWriterDAOSQL()
            : base(TABLE)
        {
        }

        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM " + TABLE + " WHERE scheduled_report_status_id = " + iID, TABLE);
            if (IsBaseEmpty)
                throw new NotFoundException("Scheduled report status ID = " + iID + " does not exist");
        }

        /// <summary>
        /// Loads the newest run of the report; the item stays new when the report has none.
        /// </summary>
        public void LoadAScheduledReportByReportID(int iReportID)
        {
            // The highest status ID of the report is taken as its newest run. With no run, MAX
            // gives NULL, nothing matches and the item stays new.
            Fill("SELECT * FROM " + TABLE + " WHERE scheduled_report_status_id = (SELECT MAX(scheduled_report_status_id) FROM " + TABLE + " WHERE report_id = " + iReportID + ")", TABLE);
        }

        public void LoadByJobHandleID(int iJobHandleID)
        {
            // Same rule as the report lookup: the run with the highest ID for the job handle. With
            // none, the item stays new.
            Fill("SELECT * FROM " + TABLE + " WHERE scheduled_report_status_id = (SELECT MAX(scheduled_report_status_id) FROM " + TABLE + " WHERE job_handle_id = " + iJobHandleID + ")", TABLE);
        }

        /// <summary>
        /// Starts a new row with the values of the status.
        /// </summary>
        public void Add(ScheduledReportStatus status)
        {
            // Drops the rows of any earlier load, so a run loaded before is not reused for the new
            // values.
            DataSet.Tables[TABLE].Clear();
            ReportID = status.ReportID;
            JobHandleID = status.JobHandleID;
            ReportStage = status.ReportState;
            ScheduledAt = status.ScheduledAt;
            ScheduledFor = status.ScheduledFor;
            PeriodStart = status.PeriodStart;
            PeriodEnd = status.PeriodEnd;
            Transport = status.Transport;
            // LastUpdated is not copied here, unlike the recipient's Add, which always fills it.
            ErrorMessage = status.ErrorMessage;
        }

        public int ReportID
        {
            get { return GetInteger("report_id"); }
            set { SetInteger("report_id", value); }
        }

        public int JobHandleID
        {
            get { return GetInteger("job_handle_id"); }
            set { SetInteger("job_handle_id", value); }
        }

        /// <summary>
        /// Stored as the integer of ScheduledReportState; renumbering the enum changes the meaning
        /// of existing rows.
        /// </summary>
        public ScheduledReportState ReportStage
        {
            get { return (ScheduledReportState)GetInteger("report_stage"); }
            set { SetInteger("report_stage", (int)value); }
        }

        /// <summary>
        /// All times of a run are written and read through the UTC accessors.
        /// </summary>
        public DateTime ScheduledAt
        {
            get { return GetUtcDateTime("scheduled_at"); }
            set { SetUtcDateTime("scheduled_at", value); }
        }

        public DateTime ScheduledFor
        {
            get { return GetUtcDateTime("scheduled_for"); }
            set { SetUtcDateTime("scheduled_for", value); }
        }

        public DateTime PeriodStart
        {
            get { return GetUtcDateTime("period_start"); }
            set { SetUtcDateTime("period_start", value); }
        }

        public DateTime PeriodEnd
        {
            get { return GetUtcDateTime("period_end"); }
            set { SetUtcDateTime("period_end", value); }
        }

        /// <summary>
        /// Stored as the integer of ReportDeliveryTransport, with the same renumbering rule as the
        /// stage.
        /// </summary>
        public ReportDeliveryTransport Transport
        {
            get { return (ReportDeliveryTransport)GetInteger("transport"); }
            set { SetInteger("transport", (int)value); }
        }

        public string ErrorMessage
        {
            get { return GetString("error_message"); }
            set { SetString("error_message", value); }
        }

        public DateTime LastUpdated
        {
            get { return GetUtcDateTime("last_updated"); }
            set { SetUtcDateTime("last_updated", value); }
        }
    }
}
