using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.AreaSearch.DAO
{
	/// <summary>
	/// THIS IS THE MAIN READER DAO CLASS
	/// 
	/// Reads areasearch_queries and areasearch_results tables.
	/// </summary>
	public class AreaSearchDAO : DAOReaderBase
	{
		/// <summary>
		/// The error message used when the aborted token is found in the query err_msg column.
		/// </summary>
		public static string AbortedErrMsg {
			// Written to err_msg to mark a cancelled query, so readers of GetQueryStatus can tell
			// an abort from a real error by comparing against this exact text.
			get { return "<ABORTED>"; }
		}

		/// <summary>
		/// Each public reader method sets this before calling Execute, and GetSqlCommand returns
		/// it, so one instance must not run two queries at the same time.
		/// </summary>
		protected string m_strSqlCommand = null;

		/// <summary>
		/// Helper function to further process the DataReader
		/// for GetQuery etc.
		/// </summary>
		/// <param name="dr">The row to parse.</param>
		/// <returns>An AreaSearchQuery with the parsed data.</returns>
		private AreaSearchQuery m_parseQueriesTableLine(IDataReader dr)
		{
			// Parse each query to find execution times
			AreaSearchQuery query = new AreaSearchQuery();
			query.QueryId	= GetInteger(dr, "areasearch_query_id");
			query.AppId		= GetInteger(dr, "application_id");
			query.UserId	= GetInteger(dr, "user_id");
			query.ViewId	= GetInteger(dr, "gate_view_id");
			query.StartTime	= GetUTCDateTime(dr, "start_time");
			query.EndTime	= GetUTCDateTime(dr, "end_time");
			query.South		= GetDouble(dr, "south");
			query.North		= GetDouble(dr, "north");
			query.West		= GetDouble(dr, "west");
			query.East		= GetDouble(dr, "east");
			// A NULL event rule column becomes -1, which matches AddQuery writing NULL for any id
			// that is zero or less.
			if (dr["gate_event_expression_evaluator_id"] != System.DBNull.Value) {
				query.EventRuleId = GetInteger(dr, "gate_event_expression_evaluator_id");
			} else {
				query.EventRuleId = -1;
			}

			return query;
		}

		/// <summary>
		/// Loads an AreaSearchQuery by query id.
		/// </summary>
		/// <param name="iQueryId">The query id to retrieve.</param>
		/// <returns>An AreaSearchQuery for the specified query id.</returns>
		/// <exception cref="ArgumentException">Thrown if query can't be found.</exception>
		public AreaSearchQuery GetQuery(int iQueryId)
		{
			// The id is an int, so concatenating it cannot inject text into the statement.
			m_strSqlCommand = "SELECT * FROM areasearch_queries WHERE areasearch_query_id=" + iQueryId;
			foreach (IDataReader dr in Execute())
			{
				// Only the first row is used; the id is expected to be unique.
				return m_parseQueriesTableLine(dr);
			}
			// Reached only when no row matches, so callers get an exception instead of an empty
			// query.
			throw new ArgumentException("Query " + iQueryId + " not found", "iQueryId");
		}

		/// <summary>
		/// Gets queries by view and user.
		/// </summary>
		/// <param name="iAppId">The application id for the appropriate views.</param>
		/// <param name="iViewId">The view id for which to get queries.</param>
		/// <param name="iUserId">An ID of a User for which to find queries.</param>
		/// <returns>An IEnumerable&lt;AreaSearchQuery&gt; with the found queries.</returns>
		public IEnumerable<AreaSearchQuery> GetUserViewQueries(int iAppId, int iViewId, int iUserId)
		{
			m_strSqlCommand = "SELECT * FROM areasearch_queries WHERE application_id = " + iAppId +
				" AND gate_view_id = " + iViewId + " AND user_id = " + iUserId;
			List<AreaSearchQuery> lst = new List<AreaSearchQuery>();
			foreach (IDataReader dr in Execute())
			{
				lst.Add(m_parseQueriesTableLine(dr));
			}
			return lst;
		}

		/// <summary>
		/// Gets queries by user.
		/// </summary>
		/// <param name="iAppId">An application id for which to find queries.</param>
		/// <param name="iUserId">An ID of a User for which to find queries.</param>
		/// <returns>An IEnumerable&lt;AreaSearchQuery&gt; with the found queries.</returns>
		public IEnumerable<AreaSearchQuery> GetUserQueries(int iAppId, int iUserId)
		{
			m_strSqlCommand = "SELECT * FROM areasearch_queries WHERE application_id = " + iAppId +
				" AND user_id = " + iUserId;
			List<AreaSearchQuery> lst = new List<AreaSearchQuery>();
			foreach (IDataReader dr in Execute())
			{
				lst.Add(m_parseQueriesTableLine(dr));
			}
			return lst;
		}

		/// <summary>
		/// Helper method that constructs what's in the middle of a MultiLocate sql statement.
		/// </summary>
		/// <param name="query">The query to base the predicates on</param>
		/// <returns>A string between between ... AND<b>&lt;here&gt;</b>AND ...</returns>
		protected string m_makeInsidePredicate(AreaSearchQuery query)
		{
			// Both BETWEEN ranges are inclusive on both ends. The times use the sortable "s"
			// format, for example 2020-01-02T03:04:05, and the doubles use the invariant culture
			// so the decimal separator is always a dot whatever the server locale.
			return "time_stamp BETWEEN '" + query.StartTime.ToString("s") + "' AND '" +
				query.EndTime.ToString("s") + "' AND latitude BETWEEN " +
				query.South.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + " AND " +
				query.North.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + " AND longitude BETWEEN " +
				query.West.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + " AND " +
				query.East.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Helper class.
		/// </summary>
		public class QueryStatus
		{
			/// <summary>
			/// The progress.
			/// </summary>
			public int ProgressPercent { get; set; }
			/// <summary>
			/// Whether done.
			/// </summary>
			public bool Done { get; set; }
			/// <summary>
			/// An eventual error message.
			/// </summary>
			public string ErrMsg { get; set; }
		}
		/// <summary>
		/// Gets a query status object.
		/// </summary>
		/// <param name="iQueryId">The query id to check.</param>
		/// <returns>A QueryStatus with the queried data.</returns>
		/// <exception cref="ArgumentException">Thrown if query can't be found.</exception>
		public QueryStatus GetQueryStatus(int iQueryId)
		{
			m_strSqlCommand = "SELECT progress_percent, done, err_msg FROM areasearch_queries WHERE areasearch_query_id=" + iQueryId;
			foreach (IDataReader dr in Execute())
			{
				QueryStatus s = new QueryStatus();
				s.ProgressPercent = GetInteger(dr, "progress_percent");
				// Any stored value other than 1 reads as not done.
				s.Done = GetInteger(dr, "done") == 1;
				s.ErrMsg = GetString(dr, "err_msg");
				return s;
			}
			throw new ArgumentException("Query " + iQueryId + " not found", "iQueryId");
		}

		/// <summary>
		/// Helper class.
		/// </summary>
		public class Match
		{
			/// <summary>
			/// The matching result id within the query (0-based, for pagination).
			/// </summary>
			public int ResultId { get; set; }
			/// <summary>
			/// The track info id.
			/// </summary>
			public int TrackInfoId { get; set; }
			/// <summary>
			/// The user id of the vehicle.
			/// </summary>
			public int UserId { get; set; }
			/// <summary>
			/// The vehicle name.
			/// </summary>
			public string VehicleName { get; set; }
			/// <summary>
			/// The user name.
			/// </summary>
			public string UserName { get; set; }
			/// <summary>
			/// The start time of this (partial) route/geofence.
			/// </summary>
			public DateTime StartTime { get; set; }
			/// <summary>
			/// The end time.
			/// </summary>
			public DateTime EndTime { get; set; }
		}
		/// <summary>
		/// Gets a search result.
		/// </summary>
		/// <param name="iQueryId">The query ID to get results from.</param>
		/// <param name="iLatestResultId">Only return result_ids greater than this value.</param>
		/// <returns>An IEnumerable&lt;Match&gt; with the query results.</returns>
		public IEnumerable<Match> GetSearchResults(int iQueryId, int iLatestResultId)
		{
			// Rows whose user is marked deleted are left out, so result ids can have gaps. The
			// caller pages by passing the highest result_id it has already seen.
			m_strSqlCommand = "SELECT ar.result_id, ar.track_info_id, u.user_id, u.name, u.username, ar.start_time, ar.end_time " +
				"FROM areasearch_results AS ar JOIN track_info AS ti ON ar.track_info_id=ti.track_info_id " +
				"JOIN users AS u ON ti.owner_id=u.user_id WHERE areasearch_query_id=" + iQueryId +
				" AND result_id > " + iLatestResultId +
				" AND deleted=0";
			List<Match> lst = new List<Match>();
			foreach (IDataReader dr in Execute())
			{
				Match m = new Match();
				m.ResultId = GetInteger(dr, "result_id");
				m.TrackInfoId = GetInteger(dr, "track_info_id");
				m.UserId = GetInteger(dr, "user_id");
				m.VehicleName = GetString(dr, "name");
				m.UserName = GetString(dr, "username");
				m.StartTime = GetUTCDateTime(dr, "start_time");
				m.EndTime = GetUTCDateTime(dr, "end_time");
				lst.Add(m);
			}
			return lst;
		}

		/// <summary>
		/// Returns the device and cmd queue item id or false if they are not set.
		/// (Explanation: This signals that the query is still waiting to be picked up.)
		/// </summary>
		/// <param name="iQueryId">The queryid to look up.</param>
		/// <param name="iDeviceID">The device ID (out parameter).</param>
		/// <param name="iQueueItemID">The queue item ID (out parameter).</param>
		/// <returns>True if the queueitem and device id were found.</returns>
		/// <exception cref="ArgumentException">Thrown if query can't be found.</exception>
		public bool GetDeviceAndCmd(int iQueryId, out int iDeviceID, out int iQueueItemID)
		{
			m_strSqlCommand = "SELECT device_id, cmd_queue_item_id FROM areasearch_queries WHERE areasearch_query_id=" + iQueryId;
			foreach (IDataReader dr in Execute())
			{
				// A NULL in either column means the query has not yet been picked up, and both out
				// values are then -1.
				if (dr["device_id"] == System.DBNull.Value || dr["cmd_queue_item_id"] == System.DBNull.Value)
				{
					iDeviceID = -1;
					iQueueItemID = -1;
					return false;
				}
				else
				{
					iDeviceID = GetInteger(dr, "device_id");
					iQueueItemID = GetInteger(dr, "cmd_queue_item_id");
					return true;
				}
			}
			// Out parameters are unassigned on this path, which is allowed only because the method
			// throws.
			throw new ArgumentException("Query " + iQueryId + " not found", "iQueryId");
		}

		/// <summary>
		/// See base.
		/// </summary>
		/// <returns>See base.</returns>
		protected override string GetSqlCommand()
		{
			return m_strSqlCommand;
		}

	}
}
