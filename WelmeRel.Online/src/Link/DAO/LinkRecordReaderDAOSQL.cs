using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using NLog;
using Privitix.Link;
using Privitix.Localization;

namespace WelmeRel.Online.Link.DAO
{
	/// <summary> A DAO-reader. </summary>
	public class LinkRecordReaderDAOSQL : DAOReaderBase
	{

		/// <summary> The SQL string. </summary>
		private string m_strSQL = null;

		/// <summary> Constructor. </summary>
		public LinkRecordReaderDAOSQL()
		{
			
		}


		/// <summary> Gets the SQL command. </summary>
		/// <returns> The SQL command. </returns>
		protected override string GetSqlCommand()
		{
			// Each query method overwrites this field before calling the reader, so one instance
			// runs one query at a time; calls on a shared instance from several threads would
			// overwrite each other's SQL.
			return m_strSQL;
		}


		/// <summary> Execute the reader. </summary>
		/// <returns> A list of linkrecords. </returns>
		protected IEnumerable<LinkRecord> ExecuteReader()
		{
			List<LinkRecord> lstRecords = new List<LinkRecord>();

			// This method is an iterator, so the SQL runs only when the caller enumerates, and it
			// uses whatever m_strSQL holds at that moment. The list declared above is never
			// filled.
			foreach (System.Data.IDataReader rdr in Execute())
			{
				// obtain namespaces
				LinkNamespace ns = LinkNamespaceCache.GetCache().GetByID(GetInteger(rdr, "link_ns_id"));

				// obtain linkable type
				LinkableType lt = LinkableTypeManager.GetLinkableType(GetInteger(rdr, "link_type_id"));

				// The stored flag maps to the action: 1 gives Detach, 0 gives Link.
				LinkAction action = GetBool(rdr, "is_detach") ? LinkAction.Detach : LinkAction.Link;

				LinkRecord linkRecord = new LinkRecord(
					GetInteger(rdr, "link_record_id"),
					ns,
					GetInteger(rdr, "user_id"),
					GetInteger(rdr, "link_id"),
					lt,
					GetUTCDateTime(rdr, "timestamp"),
					GetUTCDateTime(rdr, "ends"),
					action
				);

				yield return linkRecord;
			}
		}



		/// <summary> Obtain a list of link records. </summary>
		/// <param name="ns">A link namespace.</param>
		/// <param name="arrUserIDs">A list of user-ids.</param>
		/// <param name="dtFrom">The link timestamp start.</param>
		/// <param name="dtTo">The link timestamp end.</param>
		/// <returns> A list of linkrecords. </returns>
		internal IEnumerable<LinkRecord> GetRelevantRecords(LinkNamespace ns, int[] arrUserIDs, DateTime dtFrom, DateTime dtTo)
		{
			// Both a full timestamp and a date-only value are built. The date column repeats the
			// timestamp's date, so filtering on it narrows the rows before the timestamp test.
			string strTimestampFrom = DAOBase.BuildDateTimeString(dtFrom);
			string strTimestampTo = DAOBase.BuildDateTimeString(dtTo);
			string strDateFrom = DAOBase.BuildDateTimeString(dtFrom.Date);
			string strDateTo = DAOBase.BuildDateTimeString(dtTo.Date);

			// build the SQL
			m_strSQL = "SELECT * FROM link_record "
					+ "WHERE link_ns_id = " + ns.ID + " AND " + m_GetSqlAtOrIn("timestamp", strTimestampFrom, strTimestampTo) + " "
					+ "AND date BETWEEN " + strDateFrom + " AND " + strDateTo + " AND is_detach = 0 ";

			// if we have any user-ids
			if (arrUserIDs.Length > 0)	
			{
				m_strSQL += "AND user_id IN " + DAOBase.BuildWhereInSQLString(arrUserIDs);
			}

			return ExecuteReader();
		}

		/// <summary> Obtain any active linkrecord that applies to the provided time-stamp. </summary>
		/// <param name="iNamespaceID">The namespace id.</param>
		/// <param name="iUserID">The user id.</param>
		/// <param name="dtTimestamp">The time-stamp.</param>
		/// <param name="bIncludeUnlinks">If detach-links should be included.</param>
		/// <param name="bAutoLogout">If auto-log should be enabled.</param>
		/// <param name="tz">The TimeZone.</param>
		/// <returns> A list of linkrecords. </returns>
		internal IEnumerable<LinkRecord> GetActiveLinkRecordsAtTimestamp(int iNamespaceID, int iUserID, DateTime dtTimestamp, bool bIncludeUnlinks, bool bAutoLogout, Privitix.Localization.TimeZone tz)
		{
            string timeStamp = DAOBase.BuildDateTimeString(dtTimestamp);
            string strDate = DAOBase.BuildDateTimeString(dtTimestamp.Date);
			// A record applies when its start equals the timestamp, or lies before it with an end
			// after it. The condition "date <= day" lets the date column prune rows.
			m_strSQL = "SELECT * FROM link_record WHERE link_ns_id = " + iNamespaceID + " "
					+ "AND " + m_GetSqlAtOrIn( timeStamp, "timestamp", "ends") + " AND date <= " + strDate + " ";
			
			// include 'unlinks'
			if (!bIncludeUnlinks) {
				m_strSQL += "AND is_detach = 0 ";
			}

			// include auto-log
			if (bAutoLogout) {
				// The timestamp is moved to the local midnight of the same day and then back to
				// UTC. For example, with UTC+2 and 2024-05-10 01:00 UTC, local time is 03:00 on
				// the 10th, so the crop is 2024-05-09 22:00 UTC.
				DateTime dt = tz.ToUniversalTime(tz.ToLocalTime(dtTimestamp).Date);
                string strCropTimestamp = DAOBase.BuildDateTimeString(dt);
                string strCropDate = DAOBase.BuildDateTimeString(dt.Date);

				// Only records that started on or after that local midnight are kept, so links
				// from earlier days count as logged out.
				m_strSQL += "AND timestamp >= " + strCropTimestamp + " AND date >= " + strCropDate + " ";
			}

			// apply user filter if present
			if (iUserID > 0) {
				m_strSQL += "AND user_id = " + iUserID;
			}

			return ExecuteReader();
		}


		/// <summary> Obtain the distinct links that started within the provided period. </summary>
		/// <param name="ns">The link namespace.</param>
		/// <param name="iUserID">The user id.</param>
		/// <param name="dtStart">The period start.</param>
		/// <param name="dtEnd">The period end.</param>
		/// <returns> The link id and link type id of each link started within the period. </returns>
		internal List<KeyValuePair<int, int>> GetLinksStartedInPeriod( LinkNamespace ns,  int iUserID, DateTime dtStart, DateTime dtEnd)
		{
            string strTimestampFrom = DAOBase.BuildDateTimeString(dtStart);
            string strTimestampTo = DAOBase.BuildDateTimeString(dtEnd);
            string strDateFrom = DAOBase.BuildDateTimeString(dtStart.Date);
            string strDateTo = DAOBase.BuildDateTimeString(dtEnd.Date);

			// DISTINCT already removes duplicate rows; the Contains check below removes them again
			// on the client.
			m_strSQL = "SELECT DISTINCT link_id, link_type_id FROM link_record WHERE " + m_GetSqlAtOrIn("timestamp", strTimestampFrom, strTimestampTo) + " "
					+ "AND date BETWEEN "+ strDateFrom +" AND "+ strDateTo +" "
					+ "AND link_ns_id = " + ns.ID  +" " +
                    "AND is_detach = 0 ";
			
			// apply user filter if present
			if (iUserID > 0) {
                m_strSQL += " AND user_id = " + iUserID + " ";
			}

			List<KeyValuePair<int, int>> lstLinkIDs = new List<KeyValuePair<int,int>>();
			KeyValuePair<int, int> p;
			foreach (IDataReader dr in Execute())
			{
                p = new KeyValuePair<int, int>(GetInteger(dr, "link_id"), GetInteger(dr, "link_type_id"));
                // List.Contains is a linear scan, so this loop is quadratic in the number of
                // distinct links.
                if (!lstLinkIDs.Contains(p))
                {
					lstLinkIDs.Add(p); 
				}
			}

			return lstLinkIDs;
		}

		/// <summary> Obtain any linkrecord that applies to the provided time-stamp. </summary>
		/// <param name="iNamespaceID">The namespace id.</param>
		/// <param name="iLinkID">The link id.</param>
		/// <param name="iLinkTypeID">The link type id.</param>
		/// <param name="dtTimestamp">The time-stamp.</param>
		/// <returns> A link record if any, otherwise null. </returns>
		internal LinkRecord GetContainerAtTimestamp(int iNamespaceID, int iLinkID, int iLinkTypeID, DateTime dtTimestamp, bool bAutoLogout, Privitix.Localization.TimeZone tz)
		{
            string strTimestamp = DAOBase.BuildDateTimeString(dtTimestamp);
            string strDate = DAOBase.BuildDateTimeString(dtTimestamp.Date);
			m_strSQL = "SELECT * FROM link_record WHERE link_ns_id = " + iNamespaceID + " "
					+ "AND " + m_GetSqlAtOrIn( strTimestamp, "timestamp", "ends") + " AND date <= " + strDate + " "
					+ "AND link_id = " + iLinkID + " AND link_type_id = " + iLinkTypeID + " ";

			// include auto-log
			if (bAutoLogout) {
				DateTime dt = tz.ToUniversalTime(tz.ToLocalTime(dtTimestamp).Date);
                string strCropTimestamp = DAOBase.BuildDateTimeString(dt);
                string strCropDate = DAOBase.BuildDateTimeString(dt.Date);

				m_strSQL += "AND timestamp >= " + strCropTimestamp + " AND date >= " + strCropDate + " ";
			}

			// The first row wins. The query has no ORDER BY, so when several records match, which
			// one is returned is up to the database.
			foreach (LinkRecord rec in ExecuteReader()) {
				return rec;
			}

			return default(LinkRecord);
		}



		/// <summary> Get the maximum end allowed. </summary>
		/// <param name="iNamespaceID">The namespace id.</param>
		/// <param name="iUserID">The user id.</param>
		/// <param name="iLinkID">The link id.</param>
		/// <param name="iLinkTypeID">The link type id.</param>
		/// <param name="dtTimestamp">The time-stamp.</param>
		/// <returns> A datetime - else DateTime.MaxValue. </returns>
		internal DateTime GetMaxEnd(int iNamespaceID, int iUserID, int iLinkID, int iLinkTypeID, DateTime dtTimestamp)
		{
			// MS SQL needs TOP 1 after SELECT, while MySQL needs LIMIT 1 at the end; the shown
			// code treats any database name other than "MySQL" as MS SQL.
			string strTop = DAOFactory.DatabaseType == "MySQL" ? "" : "TOP 1 ";
			string strLimit = DAOFactory.DatabaseType == "MySQL" ? "LIMIT 1" : "";

            string strTimestamp = DAOBase.BuildDateTimeString(dtTimestamp);
            string strDate = DAOBase.BuildDateTimeString(dtTimestamp.Date);

			// Candidates are attach records for the same link, plus this user's own detaches. A
			// record with link_id 0 from this user also bounds the end.
			m_strSQL = "SELECT " + strTop + "* FROM link_record WHERE link_ns_id = " + iNamespaceID + " "
					+ "AND (is_detach = 0 OR is_detach = 1 AND user_id = " + iUserID + ") "
					+ "AND (timestamp > " + strTimestamp + " OR timestamp = " + strTimestamp + " AND user_id <> " + iUserID + ") "
					+ "AND date >= " + strDate + " "
					+ "AND (link_id = " + iLinkID + " AND link_type_id = " + iLinkTypeID + " OR link_id = 0 AND user_id = " + iUserID + ") ";

			// If nothing follows, the end is unbounded.
			DateTime dtResult = DateTime.MaxValue;

			// Rows are sorted by timestamp so the earliest following record sets the end.
			m_strSQL += "ORDER BY timestamp " + strLimit;

			foreach (LinkRecord lr in ExecuteReader())
				{

				dtResult = lr.Timestamp;
				break;
			}

			return dtResult;
		}


		/// <summary> Construct a sql at or inside 'between' string. </summary>
		/// <param name="strWhat">The 'what'.</param>
		/// <param name="strEqualOrLowerBoundary">The lower boundary.</param>
		/// <param name="strUpperBoundary">The upper boundary.</param>
		/// <returns> A sql string. </returns>
		private static string m_GetSqlAtOrIn(string strWhat, string strEqualOrLowerBoundary, string strUpperBoundary)
		{
			// This produces "(x = a OR x > a AND x < b)". AND binds tighter than OR, so the range
			// is half-open: a is included and b is excluded. Callers pass either (column, low,
			// high) or (value, startColumn, endColumn).
			return String.Format("({0} = {1} OR {0} > {1} AND {0} < {2})", strWhat, strEqualOrLowerBoundary, strUpperBoundary);
		}

		/// <summary> Obtain records ending in between the provided datetimes for the provided namespace. </summary>
		/// <param name="iApplicationID">The application id.</param>
		/// <param name="iNamespaceID">The namespace id.</param>
		/// <param name="dtEndFrom">The datetime.</param>
		/// <param name="dtEndTo">The datetime.</param>
		/// <returns> A list of linkrecords. </returns>
		internal IEnumerable<LinkRecord> GetRecordsEndingWithinPeriod(int iApplicationID, int iNamespaceID, DateTime dtEndFrom, DateTime dtEndTo)
		{
            string strEndFrom = DAOBase.BuildDateTimeString(dtEndFrom);
            string strEndTo = DAOBase.BuildDateTimeString(dtEndTo);
			// BETWEEN includes both dtEndFrom and dtEndTo.
			m_strSQL = "SELECT * FROM link_record WHERE ends BETWEEN "+ strEndFrom +" AND "+ strEndTo +"  AND is_detach = 0 ";
			
			// The namespace takes priority over the application. With neither set, records from
			// all namespaces are returned.
			if (iNamespaceID > 0) {
				m_strSQL += "AND link_ns_id = " + iNamespaceID + " ";
			}
			else if (iApplicationID > 0) {
				// obtain all namespaces within provided application, build IN selection
				List<int> lstNamespaceIDs = LinkNamespaceCache.GetCache().GetByApplication(iApplicationID).ConvertAll(delegate(LinkNamespace x) { return x.ID; });
				
				// An application with no namespaces matches no records.
				if(lstNamespaceIDs.Count > 0)
					m_strSQL += "AND link_ns_id IN " + DAOBase.BuildWhereInSQLString(lstNamespaceIDs);
				else
					return Enumerable.Empty<LinkRecord>();
			}	

			return ExecuteReader();
		}
	}
}
