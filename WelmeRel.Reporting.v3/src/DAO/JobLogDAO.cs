using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// One job of the job log (reportv3_job_log): a request to view or send a report, with its
    /// parameters, progress, timings and errors. Deliveries of a job are kept in
    /// reportv3_job_delivery and its processing statistics are linked through
    /// reportv3_job_statistics.
    /// </summary>
    internal abstract class JobLogDAO : DAOItem
    {
        protected const string TABLE = "reportv3_job_log";

        protected JobLogDAO()
            : base(TABLE)
        {
        }

        /// <summary>
        /// Throws NotFoundException rather than leaving an empty item when the job does not exist.
        /// </summary>
        public override void LoadByID(int iID)
        {
            Fill("SELECT * FROM " + TABLE + " WHERE job_log_id = " + iID, TABLE);
            if (IsBaseEmpty)
                throw new NotFoundException("JobHandle ID = " + iID + " does not exist");
        }

        public int ParentID { get { return GetInteger("parent_job_log_id"); } set { SetInteger("parent_job_log_id", value); } }
        public string JobType { get { return GetString("job_type"); } set { SetString("job_type", value); } }
        public int ReportID { get { return GetInteger("report_id"); } set { SetInteger("report_id", value); } }
        public int UserID { get { return GetInteger("user_id"); } set { SetInteger("user_id", value); } }
        public int ApplicationID { get { return GetInteger("application_id"); } set { SetInteger("application_id", value); } }
        public int RendererID { get { return GetInteger("renderer_id"); } set { SetInteger("renderer_id", value); } }
        public string Parameters { get { return GetString("parameters"); } set { SetString("parameters", value); } }
        public string SendReport { get { return GetString("send_report"); } set { SetString("send_report", value); } }
        public int DeliveryTransport { get { return GetInteger("delivery_transport"); } set { SetInteger("delivery_transport", value); } }
        public int RecipientDeviceID { get { return GetInteger("recipient_device_id"); } set { SetInteger("recipient_device_id", value); } }
        public int ScheduledReportStatusID { get { return GetInteger("scheduled_report_status_id"); } set { SetInteger("scheduled_report_status_id", value); } }
        public int PeriodOffset { get { return GetInteger("period_offset"); } set { SetInteger("period_offset", value); } }
        /// <summary>
        /// Job times are stored and read as UTC.
        /// </summary>
        public DateTime TimeAdded { get { return GetUtcDateTime("time_added"); } set { SetUtcDateTime("time_added", value); } }
        public DateTime TimeDelivered { get { return GetUtcDateTime("time_delivered"); } set { SetUtcDateTime("time_delivered", value); } }
        public int CurrentStep { get { return GetInteger("current_step"); } set { SetInteger("current_step", value); } }
        public int Steps { get { return GetInteger("steps"); } set { SetInteger("steps", value); } }
        public int ProviderDirtyCount { get { return GetInteger("provider_dirty_count"); } set { SetInteger("provider_dirty_count", value); } }
        public int ProcessingTime { get { return GetInteger("processing_time"); } set { SetInteger("processing_time", value); } }
        public int RenderingTime { get { return GetInteger("rendering_time"); } set { SetInteger("rendering_time", value); } }
        public DateTime ProcessingStarted { get { return GetUtcDateTime("processing_started"); } set { SetUtcDateTime("processing_started", value); } }
        public DateTime RenderStarted { get { return GetUtcDateTime("render_started"); } set { SetUtcDateTime("render_started", value); } }
        public string LatestError { get { return GetString("latest_error"); } set { SetString("latest_error", value); } }
        public DateTime ErrorTime { get { return GetUtcDateTime("error_time"); } set { SetUtcDateTime("error_time", value); } }
        public long CommandID { get { return GetLong("command_id"); } set { SetLong("command_id", value); } }
        public string ResultPath { get { return GetString("result_path"); } set { SetString("result_path", value); } }

        /// <summary>
        /// One row per delivery; a job can have several.
        /// </summary>
        public void AddDelivery(int iJobID, int iUserID, DateTime dtDelivered, string strStatus)
        {
            ExecuteNonQuery("INSERT INTO reportv3_job_delivery (job_log_id, user_id, time_delivered, status) VALUES (?, ?, ?, ?)", iJobID, iUserID, dtDelivered, strStatus);
        }

        /// <summary>
        /// Links one statistics record to a job. A job gets one link per processed provider, or the
        /// links the parallel executor attaches.
        /// </summary>
        public void AttachStatistics(int iJobID, int iStatisticsID)
        {
            ExecuteNonQuery("INSERT INTO reportv3_job_statistics (job_log_id, statistics_id) VALUES (?, ?)", iJobID, iStatisticsID);
        }

        /// <summary>
        /// Removes the job rows (with deliveries and statistics links) of the given jobs.
        /// </summary>
        public void DeleteJobs(List<int> lstJobIDs)
        {
            foreach (int iJobID in lstJobIDs)
            {
                ExecuteNonQuery("DELETE FROM reportv3_job_delivery WHERE job_log_id = ?", iJobID);
                ExecuteNonQuery("DELETE FROM reportv3_job_statistics WHERE job_log_id = ?", iJobID);
                ExecuteNonQuery("DELETE FROM " + TABLE + " WHERE job_log_id = ?", iJobID);
            }
        }

        public List<int> GetJobIDsByReport(int iReportID)
        {
            return m_IDs("SELECT job_log_id FROM " + TABLE + " WHERE report_id = ?", iReportID);
        }

        public List<int> GetChildJobIDs(int iJobID)
        {
            return m_IDs("SELECT job_log_id FROM " + TABLE + " WHERE parent_job_log_id = ?", iJobID);
        }

        /// <summary>
        /// Jobs a user started; only those not delivered and without error when bActiveOnly.
        /// </summary>
        public List<int> GetJobIDsByUser(int iUserID, bool bActiveOnly)
        {
            return m_IDs("SELECT job_log_id FROM " + TABLE + " WHERE user_id = ?" + (bActiveOnly ? " AND time_delivered IS NULL AND latest_error IS NULL" : "") + " ORDER BY job_log_id", iUserID);
        }

        /// <summary>
        /// The SQL must return a job_log_id column. Row keys are matched case-insensitively.
        /// </summary>
        private static List<int> m_IDs(string strSQL, params object[] arrValues)
        {
            List<int> lstIDs = new List<int>();
            foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(strSQL, arrValues))
                lstIDs.Add(Convert.ToInt32(row["job_log_id"], CultureInfo.InvariantCulture));
            return lstIDs;
        }
    }

    /// <summary>
    /// Both databases use the shared statements of the base class.
    /// </summary>
    internal class JobLogDAOMySQL : JobLogDAO
    {
    }

    /// <summary>
    /// Same as the MySQL class: no statements of its own.
    /// </summary>
    internal class JobLogDAOMSSQL : JobLogDAO
    {
    }
}
