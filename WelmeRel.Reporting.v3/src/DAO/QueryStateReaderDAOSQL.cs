/*
 * Checks stored per-user query state to decide whether a set of queries needs recalculating from
 * before a checkpoint day. GetDirtyFromCheckpoint writes one grouped SELECT into m_strSQL, which
 * GetSqlCommand returns, and then reads one row per query that has clean state on that day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    public class QueryStateReaderDAOSQL : DAOReaderBase
	{
        private static readonly string TABLE_QUERY_STATE = "reportv3_query_state";

        private string m_strSQL;

        /// <summary>
        /// Returns the day before dtCheckpoint when any query lacks clean (dirty = 0) state for
        /// every listed user on the checkpoint date. Returns DateTime.MaxValue when all are covered
        /// or when either list is empty. Example: 3 queries and 2 users, with rows for only 2
        /// queries, gives iCount 2 &lt; 3, so the result is dtCheckpoint minus one day. The SQL
        /// matches only the date part, but the returned value keeps dtCheckpoint's time of day.
        /// </summary>
        public DateTime GetDirtyFromCheckpoint(int iApplicationID, DateTime dtCheckpoint, IList<int> lstUserIDs,
            IList<SpeedQuery> queries)
        {
            if (queries.Count == 0 || lstUserIDs.Count == 0)
            {
                return DateTime.MaxValue;
            }
            else
            {
				m_strSQL = "SELECT report_query_id, COUNT(DISTINCT user_id) as user_count, MIN(checkpoint_date) as min_cp_date FROM " + TABLE_QUERY_STATE
					+ " WHERE application_id = " + iApplicationID
					+ " AND checkpoint_date = " + BuildDateTimeString(dtCheckpoint.Date)
					+ " AND user_id IN " + BuildWhereInSQLString<int>(lstUserIDs)
					+ " AND report_query_id IN " + BuildWhereInSQLString<int>(m_GetIDs(queries))
					+ " AND dirty = 0 GROUP BY report_query_id;";
				
				int iCount = 0;
				DateTime latest = DateTime.MaxValue;

				foreach (IDataReader row in Execute())
				{
					// COUNT(DISTINCT user_id) is compared with the list's Count, so a list holding
					// a user ID twice never matches.
					if (GetInteger(row, "user_count") != lstUserIDs.Count)
					{
						latest = dtCheckpoint;
						break;
					}
					iCount++;
				}
				if (iCount < queries.Count)
				{
					latest = dtCheckpoint;
				}

                return latest != DateTime.MaxValue ? latest.AddDays(-1) : DateTime.MaxValue;
            }
        }

        private IEnumerable<int> m_GetIDs(IList<SpeedQuery> queries)
        {
            foreach (SpeedQuery q in queries)
            {
                yield return q.ID;
            }
        }

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
	}
}
