using System;
using Privitix.DAO;

namespace WelmeRel.AreaSearch.DAO
{
	/// <summary>
	/// DAO for insert and delete SQL statements on areasearch tables.
	/// </summary>
	public abstract class AreaSearchWriterDAO : DAOBase
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		public AreaSearchWriterDAO()
			: base(null) { }

		/// <summary>
		/// Adds a query.
		/// </summary>
		/// <returns>The new query id.</returns>
		public int AddQuery(AreaSearchQuery query)
		{
			// Times and doubles are formatted the same way as in AreaSearchDAO's inside predicate,
			// so the stored bounds and the search predicate stay consistent.
			this.ExecuteNonQuery("INSERT INTO areasearch_queries " +
				"(user_id, application_id, gate_view_id, start_time, end_time, " +
				"south, north, west, east, gate_event_expression_evaluator_id) VALUES (" +
		        query.UserId + 
		        ", " + query.AppId +
		        ", " + query.ViewId +
		        ", '" + query.StartTime.ToString("s") +
				"', '" + query.EndTime.ToString("s") +
		        "', " + query.South.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) +
		        ", " + query.North.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) +
		        ", " + query.West.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) +
		        ", " + query.East.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) +
		        ", " + (query.EventRuleId > 0 ? query.EventRuleId.ToString() : "NULL") +
				")");

		    // This must run on the same connection straight after the INSERT, because both
		    // LAST_INSERT_ID and SCOPE_IDENTITY are scoped to the current connection or scope.
		    return m_getLatestInsertId();
		}

		/// <summary>
		/// Deletes old queries.
		/// </summary>
		/// <param name="iAppId">The application ID to believe in.</param>
		/// <param name="iUserId">The user ID to believe in.</param>
		/// <param name="iViewId">The view ID to believe in.</param>
		/// <param name="iQueryId">Queries older than this will be deleted.</param>
		public void DeleteOldQueries(int iAppId, int iUserId, int iViewId, int iQueryId)
		{
			// Only lower ids are deleted, so passing the id of the newest query keeps that query
			// and removes earlier ones for the same user, application and view.
			this.ExecuteNonQuery("DELETE FROM areasearch_queries WHERE areasearch_query_id<" + iQueryId +
				" AND user_id=" + iUserId + " AND application_id=" + iAppId + " AND gate_view_id=" + iViewId);
		}

		/// <summary>
		/// Deletes results from unknown queries.
		/// </summary>
		public void DeleteResultsFromUnknownQueries()
		{
			// This removes results left orphaned by DeleteOldQueries, since that method deletes
			// only query rows.
			this.ExecuteNonQuery("DELETE FROM areasearch_results WHERE areasearch_query_id NOT IN " +
				"(SELECT areasearch_query_id from areasearch_queries)");
		}

		/// <summary>
		/// Sets "done" to true or false.
		/// </summary>
		/// <param name="iQueryId">The query id to update.</param>
		/// <param name="bDone">Whether it's done or not.</param>
		public void SetQueryDone(int iQueryId, bool bDone)
		{
			this.ExecuteNonQuery("UPDATE areasearch_queries SET done=" + (bDone ? "1" : "0") +
				" WHERE areasearch_query_id=" + iQueryId);
		}

		/// <summary>
		/// Sets query progress.
		/// </summary>
		/// <param name="iQueryId">The query id to update.</param>
		/// <param name="iProgressPercent">The progress value in percent.</param>
		public void SetQueryProgress(int iQueryId, int iProgressPercent)
		{
			this.ExecuteNonQuery("UPDATE areasearch_queries SET progress_percent=" + iProgressPercent +
				" WHERE areasearch_query_id=" + iQueryId);
		}

		/// <summary>
		/// Sets the device id and cmd queue item id that can be used to cancel a query
		/// (by the AreaSearchCanceller class).
		/// </summary>
		/// <param name="iQueryId">The query to update.</param>
		/// <param name="iDeviceID">The device id.</param>
		/// <param name="iQueueItemID">The queue item id.</param>
		public void SetQueryDeviceAndCmd(int iQueryId, int iDeviceID, int iQueueItemID)
		{
			this.ExecuteNonQuery("UPDATE areasearch_queries SET device_id=" + iDeviceID +
				", cmd_queue_item_id=" + iQueueItemID +
				" WHERE areasearch_query_id=" + iQueryId);
		}

		/// <summary>
		/// Sets query error message.
		/// </summary>
		/// <param name="iQueryId">The query id to update.</param>
		/// <param name="strMsg">The error message.</param>
		public void SetQueryErrorMessage(int iQueryId, string strMsg)
		{
			// A null message is escaped to null, so the SQL ends up containing the literal text
			// err_msg=''.
			this.ExecuteNonQuery("UPDATE areasearch_queries SET err_msg='" + m_escapeSqlString(strMsg) +
				"' WHERE areasearch_query_id=" + iQueryId);
		}

		/// <summary>
		/// Called from DAO implementations to add a search result.
		/// </summary>
		/// <param name="iQueryId">The AreaSearchQueryId.</param>
		/// <param name="iTrackInfoId">The TrackInfoId</param>
		/// <param name="startTime">The start time of this result.</param>
		/// <param name="endTime">The end time of this result.</param>
		public void AddSearchResult(int iQueryId, int iTrackInfoId, DateTime startTime, DateTime endTime)
		{
			this.ExecuteNonQuery("INSERT INTO areasearch_results (areasearch_query_id, track_info_id, start_time, end_time) VALUES (" +
					iQueryId + ", " + iTrackInfoId + ", '" + startTime.ToString("s") + "', '" + endTime.ToString("s") + "')");
		}

		/// <summary>
		/// Escapes a value to be placed inside a quoted SQL string literal.
		/// </summary>
		/// <param name="strValue">The value to escape.</param>
		/// <returns>The escaped value, or null if the value is null.</returns>
		protected virtual string m_escapeSqlString(string strValue)
		{
			// Doubling single quotes follows standard SQL literal rules; for example, O'Neil
			// becomes O''Neil.
			return strValue == null ? null : strValue.Replace("'", "''");
		}

		/// <summary>
		/// To be implemented to get latest inserted id.
		/// </summary>
		/// <returns></returns>
		protected abstract int m_getLatestInsertId();
	}

	/// <summary>
	/// MySQL implementation of the insert and delete SQL statements on areasearch tables.
	/// </summary>
	public class AreaSearchWriterDAOMySQL
		: AreaSearchWriterDAO
	{
		/// <summary>
		/// See base.
		/// </summary>
		/// <returns>See base.</returns>
		protected override int m_getLatestInsertId()
		{
			return int.Parse(ExecuteScalar("SELECT LAST_INSERT_ID()").ToString());
		}

		/// <summary>
		/// See base. Also escapes backslashes.
		/// </summary>
		/// <param name="strValue">See base.</param>
		/// <returns>See base.</returns>
		protected override string m_escapeSqlString(string strValue)
		{
			// Backslashes are doubled before quotes because MySQL treats a backslash as an escape
			// character inside string literals; for example, a\' becomes a\\''.
			return strValue == null ? null : base.m_escapeSqlString(strValue.Replace("\\", "\\\\"));
		}
	}

	/// <summary>
	/// MSSQL implementation of the insert and delete SQL statements on areasearch tables.
	/// </summary>
	public class AreaSearchWriterDAOMSSQL
		: AreaSearchWriterDAO
	{
		/// <summary>
		/// See base.
		/// </summary>
		/// <returns>See base.</returns>
		protected override int m_getLatestInsertId()
		{
			// SCOPE_IDENTITY returns a numeric value, so its text form is parsed as an int here.
			return int.Parse(ExecuteScalar("SELECT SCOPE_IDENTITY()").ToString());
		}
	}
}
