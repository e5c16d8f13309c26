using System;
using System.Collections.Generic;
using System.Globalization;
using WelmeRel.Reporting.v3.DAO;
using WelmeRel.Reporting.v3.Diagnostics;
using WelmeRel.Reporting.v3.Views;

namespace WelmeRel.Reporting.v3.Job
{
	/// <summary>
	/// Reads the job log as views (with report, definition, application and user names).
	/// </summary>
	public class JobLogReader
	{
		/// <summary>
		/// LEFT JOINs keep jobs whose report, definition, application or user is gone; those names
		/// come back null. The text ends with a space because callers append their WHERE clause
		/// directly.
		/// </summary>
		private const string SELECT =
			"SELECT j.*, r.name AS report_name, rd.report_definition_id AS definition_id, rd.name AS definition_name, " +
			"a.name AS application_name, u.username AS user_username, u.name AS user_name " +
			"FROM reportv3_job_log j " +
			"LEFT JOIN reportv3_report r ON r.report_id = j.report_id " +
			"LEFT JOIN reportv3_report_definition rd ON rd.report_definition_id = r.report_definition_id " +
			"LEFT JOIN applications a ON a.application_id = j.application_id " +
			"LEFT JOIN users u ON u.user_id = j.user_id ";

		/// <summary>
		/// The view of a job; throws NotFoundException when there is none.
		/// </summary>
		public JobLogView GetByID(int iID)
		{
			// Returns the first row; IDs are unique, so there is at most one.
			foreach (JobLogView view in m_Read(SELECT + "WHERE j.job_log_id = ?", iID))
				return view;
			throw new Privitix.DAO.NotFoundException("JobHandle ID = " + iID + " does not exist");
		}

		public IEnumerable<JobLogView> GetByID(int[] arrIDs)
		{
			// An empty or null list returns no views without querying, since "IN ()" is not valid
			// SQL.
			if (arrIDs == null || arrIDs.Length == 0)
				return new List<JobLogView>();
			// One placeholder per ID, the IDs passed as values; three IDs give "?, ?, ?".
			string strIn = string.Join(", ", Array.ConvertAll(arrIDs, i => "?"));
			return m_Read(SELECT + "WHERE j.job_log_id IN (" + strIn + ") ORDER BY j.job_log_id", Array.ConvertAll(arrIDs, i => (object)i));
		}

		/// <summary>
		/// Jobs added in the period whose report, definition, application or user name contains
		/// the search text (all when it is empty).
		/// </summary>
		public IEnumerable<JobLogView> Get(DateTime dtFrom, DateTime dtTo, string strSearch)
		{
			if (string.IsNullOrEmpty(strSearch))
				return m_Read(SELECT + "WHERE j.time_added >= ? AND j.time_added <= ? ORDER BY j.job_log_id", dtFrom, dtTo);
			// The search text is put into LIKE as it is, so % and _ in it act as wildcards.
			string strLike = "%" + strSearch + "%";
			// The pattern is passed five times, once per name column; the count must match the
			// placeholders.
			return m_Read(SELECT + "WHERE j.time_added >= ? AND j.time_added <= ? AND (r.name LIKE ? OR rd.name LIKE ? OR a.name LIKE ? OR u.username LIKE ? OR u.name LIKE ?) ORDER BY j.job_log_id",
				dtFrom, dtTo, strLike, strLike, strLike, strLike, strLike);
		}

		/// <summary>
		/// The jobs a user started in an application, oldest first.
		/// </summary>
		public IEnumerable<JobLogView> GetJobLogBySession(int iApplicationID, int iUserID)
		{
			return m_Read(SELECT + "WHERE j.application_id = ? AND j.user_id = ? ORDER BY j.job_log_id", iApplicationID, iUserID);
		}

		/// <summary>
		/// A job's parameter values and deliveries.
		/// </summary>
		public JobLogDetailedView GetDetails(int iJobID)
		{
			JobHandle handle = JobHandle.Get(iJobID);
			JobLogDetailedView view = new JobLogDetailedView();
			view.JobID = iJobID;
			view.Parameters = new ParameterValuesView(handle.Parameters);
			view.Deliveries = new List<DeliveryInfo>();
			// Deliveries come in the order they were added; LEFT JOIN keeps deliveries of removed
			// users with null name and email.
			foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(
				"SELECT d.user_id, d.time_delivered, d.status, u.name AS user_name, u.email AS email FROM reportv3_job_delivery d LEFT JOIN users u ON u.user_id = d.user_id WHERE d.job_log_id = ? ORDER BY d.job_delivery_id", iJobID))
			{
				view.Deliveries.Add(new DeliveryInfo()
				{
					UserID = m_Int(row, "user_id"),
					UserName = row["user_name"] as string,
					Email = row["email"] as string,
					TimeDelivered = m_Date(row, "time_delivered"),
					Status = row["status"] as string
				});
			}
			return view;
		}

		/// <summary>
		/// The statistics of the provider runs of a job.
		/// </summary>
		public IEnumerable<Statistics> GetProcessStatistics(int iJobID)
		{
			return new StatisticsDAO().GetByJob(iJobID);
		}

		/// <summary>
		/// All rows are read into a list before it is returned. Columns read with row[...] must be
		/// in the result, since a Dictionary indexer throws for a missing key; m_Int and m_Date
		/// give 0 and MinValue instead.
		/// </summary>
		private static List<JobLogView> m_Read(string strSQL, params object[] arrValues)
		{
			List<JobLogView> lstViews = new List<JobLogView>();
			foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(strSQL, arrValues))
			{
				lstViews.Add(new JobLogView()
				{
					ID = m_Int(row, "job_log_id"),
					ParentID = m_Int(row, "parent_job_log_id"),
					JobType = row["job_type"] as string,
					ReportName = row["report_name"] as string,
					DefinitionName = row["definition_name"] as string,
					DefinitionID = m_Int(row, "definition_id"),
					ApplicationID = m_Int(row, "application_id"),
					ApplicationName = row["application_name"] as string,
					TimeAdded = m_Date(row, "time_added"),
					TimeDelivered = m_Date(row, "time_delivered"),
					UserUsername = row["user_username"] as string,
					UserName = row["user_name"] as string,
					SendReport = row["send_report"] as string,
					CurrentStep = m_Int(row, "current_step"),
					Steps = m_Int(row, "steps"),
					ProviderDirtyCount = m_Int(row, "provider_dirty_count"),
					ProcessingTime = m_Int(row, "processing_time"),
					RenderingTime = m_Int(row, "rendering_time"),
					ProcessingStarted = m_Date(row, "processing_started"),
					RenderStarted = m_Date(row, "render_started"),
					LatestError = row["latest_error"] as string,
					ErrorTime = m_Date(row, "error_time"),
					CommandID = row["command_id"] == null ? 0 : Convert.ToInt64(row["command_id"], CultureInfo.InvariantCulture),
				});
			}
			return lstViews;
		}

		/// <summary>
		/// A missing or null column reads as 0, so a job without parent has ParentID 0.
		/// </summary>
		private static int m_Int(Dictionary<string, object> row, string strColumn)
		{
			object o;
			return row.TryGetValue(strColumn, out o) && o != null ? Convert.ToInt32(o, CultureInfo.InvariantCulture) : 0;
		}

		/// <summary>
		/// Anything that is not a DateTime gives DateTime.MinValue. The stored time is only marked
		/// as UTC, never converted.
		/// </summary>
		private static DateTime m_Date(Dictionary<string, object> row, string strColumn)
		{
			object o;
			if (row.TryGetValue(strColumn, out o) && o is DateTime)
				return DateTime.SpecifyKind((DateTime)o, DateTimeKind.Utc);
			return DateTime.MinValue;
		}
	}
}
