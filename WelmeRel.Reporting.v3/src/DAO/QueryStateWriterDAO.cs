/*
 * Tracks, for each application, user, report query and checkpoint day, whether a stored query
 * state is dirty, using the query-state table. LoadByQueries must run first. It fills a DataSet
 * with the matching rows and records the loaded day window and query list. SetStateClean and
 * GetDirtyQueries check against that record before they read or edit rows in memory. SetStateDirty
 * and both ClearCheckpoints overloads send SQL straight to the database and need no prior load,
 * and subclasses supply the database-specific pruning of old checkpoints.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;

namespace WelmeRel.Reporting.v3.DAO
{
    public abstract class QueryStateWriterDAO : DAOBase
    {
        /// <summary>
        /// Serves both as the database table name and as the DataSet table name used by Fill,
        /// FindRow and the row-inserted handler.
        /// </summary>
        protected static readonly string TABLE_QUERY_STATE = "reportv3_query_state";

        private int m_iApplicationID;
        private int m_iUserID;
        /// <summary>
        /// Both bounds are stored as date parts only and limit the days that SetStateClean and
        /// GetDirtyQueries accept.
        /// </summary>
        private DateTime m_dtFirstCheckpoint;
        private DateTime m_dtLastCheckpoint;

        /// <summary>
        /// Holds a copy of the list given to LoadByQueries, so later changes to the caller's list
        /// do not change which queries count as loaded.
        /// </summary>
        private List<SpeedQuery> m_listQueries = null;
        private bool bLoaded = false;

        /// <summary>
        /// Subclasses implement this to delete at most iCount old rows of one application and
        /// return the count from ExecuteNonQuery.
        /// </summary>
        public abstract int ClearCheckpoints(int iApplicationID, DateTime dtOlderThan, int iCount);

        public QueryStateWriterDAO()
            : base(TABLE_QUERY_STATE)
        { }

        public void LoadByQueries(int iApplicationID, DateTime firstCheckpoint, DateTime lastCheckpoint, int iUserID, IList<SpeedQuery> listQueries)
        {
            if (listQueries == null)
                throw new ArgumentNullException("List of queries is null.");
            if (listQueries.Count == 0)
                throw new ArgumentException("List of queries is empty.");
            if (lastCheckpoint < firstCheckpoint)
                throw new ArgumentException("LastCheckpoint is smaller than FirstCheckpoint.");
            // Loads a half-open day window: checkpoints strictly after the first day, up to and
            // including the last. With firstCheckpoint at day 1 10:00 and lastCheckpoint at day 3,
            // rows for days 2 and 3 are loaded.
            string strSQL = @"SELECT application_id, checkpoint_date, user_id, report_query_id, dirty 
                              FROM " + TABLE_QUERY_STATE + @"
                              WHERE application_id = " + iApplicationID + @"
                              AND checkpoint_date > " + DAOBase.BuildDateTimeString(firstCheckpoint.Date) + @"
                              AND checkpoint_date <= " + DAOBase.BuildDateTimeString(lastCheckpoint.Date) + @"
                              AND user_id = " + iUserID + @"
                              AND report_query_id IN " + DAOBase.BuildWhereInSQLString(m_GetIDs(listQueries)) + @"
                            ";
            Fill(strSQL, TABLE_QUERY_STATE);

            // This is set only after Fill returns, so a failed load leaves the in-memory methods
            // refusing to run.
            bLoaded = true;

            m_listQueries = new List<SpeedQuery>(listQueries);
            m_iApplicationID = iApplicationID;
            m_iUserID = iUserID;
            m_dtFirstCheckpoint = firstCheckpoint.Date;
            m_dtLastCheckpoint = lastCheckpoint.Date;
        }

        public void SetStateClean(DateTime dtCheckpoint, SpeedQuery query)
        {
            if (!bLoaded)
                throw new InvalidOperationException("Call LoadByQueries() first.");
            if (dtCheckpoint.Date < m_dtFirstCheckpoint || dtCheckpoint.Date > m_dtLastCheckpoint)
                throw new InvalidOperationException("The requested date is outside of loaded period.");
            m_EnsureQueryIsLoaded(query);

            // Reuses the loaded row if there is one; otherwise it builds a new detached row keyed
            // to the loaded application and user.
            DataRow dr = m_GetStateRow(dtCheckpoint, query);
            if (dr == null)
            {
                dr = DataSet.Tables[TABLE_QUERY_STATE].NewRow();
                SetInteger(dr, "report_query_id", query.ID);
                SetInteger(dr, "application_id", m_iApplicationID);
                SetInteger(dr, "user_id", m_iUserID);
                SetUtcDateTime(dr, "checkpoint_date", dtCheckpoint.Date);
            }
            SetBool(dr, "dirty", false);
            // Only a newly built row is detached, and adding an existing row again would throw, so
            // repeated calls for one checkpoint stay harmless.
            if (dr.RowState == DataRowState.Detached)
            {
                DataSet.Tables[TABLE_QUERY_STATE].Rows.Add(dr);
            }
        }

        public List<int> GetDirtyQueries(DateTime dtCheckpoint, IList<SpeedQuery> listQueries)
        {
            if (!bLoaded)
                throw new InvalidOperationException("Call LoadByQueries() first.");
            if (dtCheckpoint.Date < m_dtFirstCheckpoint || dtCheckpoint.Date > m_dtLastCheckpoint)
                throw new InvalidOperationException("The requested date is outside of loaded period.");

            List<int> dirtyQueryIDs = new List<int>();
            foreach (SpeedQuery query in listQueries)
            {
                m_EnsureQueryIsLoaded(query);
                DataRow drState = m_GetStateRow(dtCheckpoint, query);
                // A query with no state row for that day counts as dirty. The result keeps the
                // order of listQueries and repeats an ID that is listed twice.
                if (drState == null || GetBool("dirty", drState))
                {
                    dirtyQueryIDs.Add(query.ID);
                }
            }
            return dirtyQueryIDs;
        }

        private void m_EnsureQueryIsLoaded(SpeedQuery query)
        {
            if (query == null)
                throw new ArgumentNullException("Query is null.");
            // Membership is checked by ID, not by reference.
            if (!m_listQueries.Exists(delegate(SpeedQuery q) { return q.ID == query.ID; }))
                throw new InvalidOperationException("Query is not loaded (" + query.ID + ").");
        }

        private DataRow m_GetStateRow(DateTime dtCheckpoint, Query query)
        {
            // Matches only the query ID and the day, because every loaded row already shares one
            // application and one user.
            return FindRow(TABLE_QUERY_STATE, delegate(DataRow dr)
            {
                return GetInteger("report_query_id", dr) == query.ID &&
                       GetUtcDateTime("checkpoint_date", dr).Date == dtCheckpoint.Date;
            });
        }

        public void SetStateDirty(int iApplicationID, DateTime fromCheckpoint, DateTime toCheckpoint, int iUserID, IList<SpeedQuery> listQueries)
        {
            // A null or empty list does nothing, which avoids an empty IN clause. The UPDATE runs
            // against the database without needing LoadByQueries and leaves loaded rows untouched.
            if (listQueries != null && listQueries.Count > 0)
            {
                ExecuteNonQuery("UPDATE " + TABLE_QUERY_STATE + @"
                          SET dirty = 1
                          WHERE application_id = " + iApplicationID + @"
                          AND checkpoint_date > " + DAOBase.BuildDateTimeString(fromCheckpoint.Date) + @"
                          AND checkpoint_date <= " + DAOBase.BuildDateTimeString(toCheckpoint.Date) + @"
                          AND user_id = " + iUserID + @"
                          AND report_query_id IN " + DAOBase.BuildWhereInSQLString(m_GetIDs(listQueries)) + @"
                          AND dirty = 0; ");
            }
        }

        public void ClearCheckpoints(SpeedQuery query)
        {
        	// Removes this query's rows for every application, user and day.
        	ExecuteNonQuery("DELETE FROM " + TABLE_QUERY_STATE + @" WHERE report_query_id = " + query.ID);
        }

        private IEnumerable<int> m_GetIDs(IList<SpeedQuery> queries)
        {
            foreach (SpeedQuery query in queries)
            {
                yield return query.ID;
            }
        }

        protected override bool UpdateBatch(string strTableName)
        {
            return strTableName == TABLE_QUERY_STATE;
        }

        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            // For the state table, the row is marked skipped and its changes are accepted, which
            // leaves it Unchanged, instead of going to the base handler.
            if (e.Row.Table.TableName == TABLE_QUERY_STATE)
            {
                // Just skip the insertion.
                e.Status = UpdateStatus.SkipCurrentRow;
                e.Row.AcceptChanges();
            }
            else
            {
                base.OnRowInserted(e);
            }
        }
    }
}
