/*
 * Reads and writes one row of the event table together with its argument values and its per-day
 * index rows. Loading a row by LongID or by LoadCurrent leads to OnLoaded, which reads the event's
 * argument values into _dicArgs and the event_date_info row for the day of BoundingBox.MaxTime
 * into m_dateInfo. AddArgumentValue adds to or changes that same dictionary. Update stamps the
 * server time, writes the event row and then each cached argument row, and then makes sure the
 * event is linked through event_info_map to a date row for its day. The bulk methods delete or
 * close many events through IN lists of event ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Privitix.DAO;
using Privitix.Geo;
using NLog;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO for EventWriter using SQL
    /// </summary>
    public abstract class EventWriterDAOSQL : DAOItem
    {
        #region DataDefinition
        /// <summary>
        /// Table name passed to the base constructor and used in the SELECT statements below; the
        /// bulk statements name the event table directly.
        /// </summary>
        private const string EVENT_TABLE_NAME = "event";
        #endregion

        #region Implementation of EventWriterDAOBase
        /// <summary>
        /// Create a new EventWriterDAOBase
        /// </summary>
        public EventWriterDAOSQL()
            : base(EVENT_TABLE_NAME, PoolingMode.None)
        {
        }

        
        /// <summary>
        /// The true flag of Obsolete turns any compiled use of ID on this type into an error. A
        /// call made through a base-class reference still reaches the getter, which throws.
        /// </summary>
        [Obsolete("Do not use. Use LongID instead", true)]
        public override int ID
        {
            get { throw new NotSupportedException("Use LongID instead"); }
        }

        /// <summary>
        /// The 64-bit event_id column; before the row is inserted it has no database-assigned value
        /// yet.
        /// </summary>
        public virtual long LongID
        {
            get { return GetLong("event_id"); }
        }


        /// <summary>
        /// Application ID
        /// </summary>
        public int ApplicationID
        {
            get { return GetInteger("application_id"); }
            set { SetInteger("application_id", value); }
        }

        public int ExpressionEvaluatorID
        {
            get { return GetInteger("expression_evaluator_id"); }
            set { SetInteger("expression_evaluator_id", value); }
        }

        public int UserID
        {
            get { return GetInteger("user_id"); }
            set { SetInteger("user_id", value); }
        }

        /// <summary>
        /// Stored as two double columns; Position is built with longitude first, then latitude, and
        /// the setter writes the same two columns.
        /// </summary>
        public Position StartPosition
        {
            get { return new Position(GetDouble("start_longitude"), GetDouble("start_latitude")); }
            set
            {
                SetDouble("start_longitude", value.Longitude);
                SetDouble("start_latitude", value.Latitude);
            }
        }

        public Position EndPosition
        {
            get { return new Position(GetDouble("end_longitude"), GetDouble("end_latitude")); }
            set
            {
                SetDouble("end_longitude", value.Longitude);
                SetDouble("end_latitude", value.Latitude);
            }
        }

        /// <summary>
        /// MaxTime of this box picks the day used for the event_date_info row in OnLoaded and in
        /// Update.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get { return GetBoundingBox(); }
            set { SetBoundingBox(value); }
        }

        /// <summary>
        /// Flag to indicate that the event is open,
        /// it only happened in last message, not ended yet.
        /// </summary>
        public bool Ongoing
        {
            get { return GetBool("ongoing"); }
            set { SetBool("ongoing", value); }
        }

        public bool Closed
        {
            get { return GetBool("closed"); }
            set { SetBool("closed", value); }
        }

        public int ClosedByUserID
        {
            get { return GetInteger("closed_by_user_id"); }
            set { SetInteger("closed_by_user_id", value); }
        }

        public DateTime ClosedTimeStamp
        {
            get { return GetUtcDateTime("closed_time_stamp"); }
            set { SetUtcDateTime("closed_time_stamp", value); }
        }
        
        #endregion
        /// <summary>
        /// Add a new value for a argument to this event. This value is cached until the event is updated.
        /// </summary>
        /// <param name="iNotifierID"></param>
        /// <param name="strValue"></param>
        /// <param name="strSIValue"></param>
        public void AddArgumentValue(int iNotifierID, string strValue, string strSIValue)
        {
            // Created on first use, because OnLoaded leaves the field null when the event has no
            // stored arguments.
            if (_dicArgs == null)
                _dicArgs = new Dictionary<int, EventArgumentValueDAO>();

            //FIN-2802. Long strings can be pretty expensive.
            strValue = strValue.Length > 255 ? strValue.Substring(0, 255) : strValue;
            // Both values are cut to their first 255 characters, so a 300-character value keeps
            // characters 0 to 254. strSIValue may be null and stays null. strValue has its Length
            // read without a null check, so it must not be null.
            strSIValue = strSIValue != null && strSIValue.Length > 255 ? strSIValue.Substring(0, 255) : strSIValue;

            EventArgumentValueDAO evtArg = null;
            // TryGetValue leaves evtArg null when the notifier has no cached value, so each
            // notifier holds at most one value per event.
            _dicArgs.TryGetValue(iNotifierID, out evtArg);
            if (evtArg == null)
            {
                evtArg = new EventArgumentValueDAO();
                _dicArgs[iNotifierID] = evtArg;
                // For an event not yet inserted, this id is replaced by OnRowInserted once the
                // event row gets its event_id.
                evtArg.EventID = LongID;
                evtArg.NotifierID = iNotifierID;
                evtArg.Value = strValue;
                evtArg.SIValue = strSIValue;
            }
            else
            {
                // A field is assigned only when its value differs, so repeating the same value
                // does not set the column again.
                if (evtArg.Value != strValue)
                    evtArg.Value = strValue;
                if (evtArg.SIValue != strSIValue)
                    evtArg.SIValue = strSIValue;
            }
        }

        /// <summary>
        /// Same pattern as ID: using it is a compile error, and a call through a base reference
        /// throws.
        /// </summary>
        [Obsolete("Use LoadByLongID instead", true)]
        public override void LoadByID(int iID)
        {
            throw new NotSupportedException("Use LoadByLongID() instead");
        }

        public virtual void LoadByLongID(long longId)
        {
            Fill("SELECT * FROM "+EVENT_TABLE_NAME+" WHERE event_id = " + longId);
        }
        
        /// <summary>
        /// Selects the row for this evaluator and user that has ongoing = 1. Note the argument
        /// order: evaluator first, then user.
        /// </summary>
        public void LoadCurrent(int iExpressionEvaluatorID, int iUserID)
        {
            string strSQL = "SELECT * FROM "+EVENT_TABLE_NAME+" WHERE expression_evaluator_id = " + iExpressionEvaluatorID +
                " AND user_id = " + iUserID + " AND ongoing = 1 ";
            Fill(strSQL);
        }

        protected override void OnLoaded(string strTableName)
        {
            base.OnLoaded(strTableName);
            // LoadArguments returns null when the event has no argument rows, so _dicArgs can be
            // null after a load.
            EventArgumentValueReader reader = new EventArgumentValueReader();
            _dicArgs = reader.LoadArguments(LongID);
            // Replaces any cached date row with the one for the loaded event's MaxTime day, for
            // the same evaluator and user. m_AssertDateInfo compares against this row.
            m_dateInfo = new DateInfo();
            m_dateInfo.Load(BoundingBox.MaxTime.Date, this.ExpressionEvaluatorID, this.UserID);
        }

        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            // Copies the newly generated event_id into every cached argument, including arguments
            // added before the first save, so their rows point at this event.
            base.OnRowInserted(e);
            if (_dicArgs != null)
            {
                foreach (EventArgumentValueDAO val in _dicArgs.Values)
                {
                    val.EventID = GetLong("event_id");
                }
            }
        }

        public override void Update()
        {
            // A deleted row is not stamped. The UTC time is split between server_time_stamp and
            // the milliseconds column server_time_stamp_ms.
            if (!IsBaseDataRowDeleted)
            {
                SetUtcDateTimeWithMilliseconds("server_time_stamp", "server_time_stamp_ms", DateTime.UtcNow);
            }
            // The event row is written before the arguments, so a new event already has its id,
            // through OnRowInserted, when the argument rows are written.
            base.Update();

            if (_dicArgs != null)
            {
                foreach (EventArgumentValueDAO val in _dicArgs.Values)
                {
                    val.Update();
                }
            }

            // Date indexing is skipped once the row has been removed.
            if (!IsBaseRemoved)
            {
                m_AssertDateInfo(this.BoundingBox.MaxTime, this.ExpressionEvaluatorID, this.UserID, this.LongID);
            }
        }

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One event_date_info row per day, evaluator and user. Events are linked to it through
        /// event_info_map rows with info_kind 0. The code treats ID 0 as "no row loaded".
        /// </summary>
        private class DateInfo : DAOBase
        {
            public DateInfo() : base("event_date_info", true)
            { }
            public void Load(DateTime date, int iRuleID, int iUserID)
            {
                // Matches on the date part only, so any time of day on the same date finds the
                // same row.
                Fill("SELECT * FROM event_date_info WHERE date = "+BuildDateTimeString(date.Date)+
                    " AND expression_evaluator_id = "+ iRuleID+ " AND user_id = "+ iUserID);
            }
            public int ID { get { return GetInteger("event_date_info_id"); } }
            public DateTime Date
            {
                get { return GetUtcDateTime("date"); }
                // Only the date part is stored.
                set { SetUtcDateTime("date", value.Date); }
            }
            public int RuleID
            {
                get { return GetInteger("expression_evaluator_id"); }
                set { SetInteger("expression_evaluator_id", value); }
            }
            public int UserID
            {
                get { return GetInteger("user_id"); }
                set { SetInteger("user_id", value); }
            }
            /// <summary>
            /// Find out if the event is list as part of this date.
            /// </summary>
            /// <param name="iEventID"></param>
            /// <returns></returns>
            public bool IsEventAttached(long iEventID)
            {
                bool bRet = false;
                // Without a loaded row there is nothing to link to, so the answer is false and no
                // query runs.
                if (ID > 0)
                {
                    // Convert.ToInt64 accepts the COUNT result whether the provider returns it as
                    // int or long.
                    bRet = Convert.ToInt64(ExecuteScalar("SELECT COUNT(event_info_id) FROM event_info_map WHERE event_info_id = " + ID + " AND event_id = " + iEventID)) > 0;
                }
                return bRet;
            }
            /// <summary>
            /// Link a event with this day.
            /// A duplicate key error is ignored, since the link then already exists.
            /// </summary>
            /// <param name="iEventID"></param>
            public void AttachEvent(long iEventID)
            {
                // Does nothing when no row is loaded, so callers must create the row first (see
                // m_CreateInfo).
                if (ID > 0)
                {
                    try
                    {
                        ExecuteNonQuery(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "INSERT INTO event_info_map (event_info_id, event_id, info_kind) VALUES ({0},{1},{2})",
                            ID,
                            iEventID,
                            0));
                    }
                    catch (DAOException e)
                    {
                        // The bare throw rethrows every other error with its original stack trace.
                        if (e.NativeError != SqlError.DuplicatedKey)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cheap caching system for daily info. Checks if the info exists yet, if it doesn't, then it creates the info.
        /// </summary>
        /// <param name="date"></param>
        private void m_AssertDateInfo(DateTime date, int iRuleID, int iUserID, long iEventID)
        {
            // Fills the days between the cached day and the target day, but only when a cached row
            // exists and the gap is at least two days. Example: cached the 1st, target the 5th:
            // the loop covers the 2nd, 3rd and 4th, loading or creating each row and linking the
            // event. With cached the 1st and target the 2nd, the 2nd < 2nd test is false and
            // nothing is filled.
            if (m_dateInfo != null && m_dateInfo.ID > 0 && (m_dateInfo.Date.AddDays(1) < date.Date))
            {
                for (DateTime dtIter = m_dateInfo.Date.AddDays(1); dtIter < date.Date; dtIter = dtIter.AddDays(1))
                {
                    m_dateInfo = new DateInfo();
                    m_dateInfo.Load(dtIter, iRuleID, iUserID);
                    if (m_dateInfo.ID == 0)
                    {
                        m_dateInfo = m_CreateInfo(dtIter, iRuleID, iUserID);
                        m_dateInfo.AttachEvent(iEventID);
                    }
                    else if (!m_dateInfo.IsEventAttached(iEventID))
                    {
                        m_dateInfo.AttachEvent(iEventID);
                    }
                }
            }

            // When the cached row is already for the target day, no query runs, so repeated
            // updates within one day cost nothing. Otherwise the row is loaded and the event
            // linked. If the row does not exist, IsEventAttached returns false and AttachEvent
            // does nothing, which leaves the work to the next block.
            if (m_dateInfo == null || m_dateInfo.Date != date.Date)
            {
                m_dateInfo = new DateInfo();
                m_dateInfo.Load(date, iRuleID, iUserID);
                
                if(!m_dateInfo.IsEventAttached(iEventID))
                {
                    m_dateInfo.AttachEvent(iEventID);
                }
                
            }
            // Reached with ID 0 when the target day has no row yet: the row is created and the
            // event linked to it.
            if (m_dateInfo.ID == 0)
            {
                m_dateInfo = m_CreateInfo(date, iRuleID, iUserID);
                m_dateInfo.AttachEvent(iEventID);
            }
        }

        /// <summary>
        /// Inserts a new date row. If the insert fails because a row with the same key already
        /// exists, that existing row is loaded instead, so the caller always gets a row for the
        /// day. Any other DAOException is thrown again.
        /// </summary>
        private DateInfo m_CreateInfo(DateTime date, int iRuleID, int iUserID)
        {
            DateInfo ret = null;
            try
            {
                ret = new DateInfo();
                ret.Date = date;
                ret.RuleID = iRuleID;
                ret.UserID = iUserID;
                ret.Update();
            }
            catch (DAOException ex)
            {
                if(ex.NativeError == SqlError.DuplicatedKey)
                {
                    ret = new DateInfo();
                    ret.Load(date, iRuleID, iUserID);
                }
                else
                {
                    throw ex;
                }
            }
            return ret;
        }

        /// <summary>
        /// Cached per instance across Update calls and compared by day in m_AssertDateInfo.
        /// </summary>
        DateInfo m_dateInfo = null;
        /// <summary>
        /// Argument values keyed by notifier id. It is null until they are loaded or
        /// AddArgumentValue is called.
        /// </summary>
        Dictionary<int, EventArgumentValueDAO> _dicArgs = null;

        /// <summary>
        /// One row of event_argument_value. OnRowInserted is overridden with an empty body, so the
        /// base handling for inserted rows does not run for these rows.
        /// </summary>
        class EventArgumentValueDAO : DAOBase
        {
            public EventArgumentValueDAO()
                : base("event_argument_value", PoolingMode.None)
            {
            }

            public int NotifierID { get { return GetInteger("event_argument_notifier_id"); } set { SetInteger("event_argument_notifier_id", value); } }
            public long EventID { get { return GetLong("event_id"); } set { SetLong("event_id", value); } }
            public string Value { get { return GetString("value"); } set { SetString("value", value); } }
            public string SIValue { get { return GetString("si_value"); } set { SetString("si_value", value); } }
            protected override void OnRowInserted(RowUpdatedEventArgs e)
            {
            }
        }

        class EventArgumentValueReader : DAOReaderBase
        {
            string m_strSQL = null;
            /// <summary>
            /// Returns null, not an empty dictionary, when no rows match. If two rows share a
            /// notifier id, the later row replaces the earlier one.
            /// </summary>
            public Dictionary<int,EventArgumentValueDAO> LoadArguments(long lngEventID)
            {
                Dictionary<int, EventArgumentValueDAO> ret = null;
                m_strSQL = "SELECT * FROM event_argument_value WHERE event_id = " + lngEventID;
                // Each row is copied into a column-name-to-value dictionary and loaded into a new
                // DAO with LoadByDict.
                foreach (IDataReader reader in Execute())
                {
                    if (ret == null)
                        ret = new Dictionary<int, EventArgumentValueDAO>();
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    EventArgumentValueDAO dao = new EventArgumentValueDAO();
                    dao.LoadByDict(row);
                    ret[dao.NotifierID] = dao;
                }
                return ret;
            }

            /// <summary>
            /// Returns the query set by LoadArguments, which must therefore be set before Execute
            /// runs.
            /// </summary>
            protected override string GetSqlCommand()
            {
                return m_strSQL;
            }
        }

        /// <summary>
        /// Always returns an empty string; assignments are ignored.
        /// </summary>
        public override string BOType
        {
            get { return String.Empty; }
            set { }
        }

        #region Extra Methods
        /// <summary>
        /// Deletes up to iCount events of the user together with their arguments, unshared date rows and
        /// index links, and returns the number of event rows deleted. When there are no ids, the
        /// empty list's count is returned, which is zero.
        /// </summary>
        public virtual int RemoveEventsByUser(int iUserID, int iCount)
        {
            List<long> iEvents = new List<long>(GateDAOFactory.GetDAOFactory().GetEventReaderDAO().GetEventIDByUser(iUserID, iCount));
            string strWhereString = DAOBase.BuildWhereInSQLString(iEvents);
            if (!String.IsNullOrEmpty(strWhereString))
            {
                ExecuteNonQuery("DELETE FROM event_argument_value WHERE event_id IN " + strWhereString);
                // Deletes date rows whose links all belong to events being removed. For example, a
                // day linked to events 7 and 9 is kept when only 7 is removed. This must run
                // before the event_info_map delete, because both the join and the NOT EXISTS test
                // read those links.
                ExecuteNonQuery("DELETE di FROM event_info_map m JOIN event_date_info di ON di.event_date_info_id = m.event_info_id WHERE m.event_id IN " + strWhereString
                    + " AND NOT EXISTS (SELECT 1 FROM event_info_map m2 WHERE m2.event_info_id = di.event_date_info_id AND m2.event_id NOT IN " + strWhereString + ")");
                ExecuteNonQuery("DELETE FROM event_info_map WHERE event_id IN " + strWhereString);     
                // The returned count is the number of rows deleted from event only.
                return ExecuteNonQuery("DELETE FROM event WHERE event_id IN " + strWhereString);
            }
            else
                return iEvents.Count;
        }
        /// <summary>
        /// Same steps and order as RemoveEventsByUser, with the ids chosen by rule instead of by
        /// user.
        /// </summary>
        public virtual int RemoveEventsByRule(int iRuleID, int iCount)
        {
            List<long> iEvents = new List<long>(GateDAOFactory.GetDAOFactory().GetEventReaderDAO().GetEventIDByRule(iRuleID, iCount));
            string strWhereString = DAOBase.BuildWhereInSQLString(iEvents);
            if (!String.IsNullOrEmpty(strWhereString))
            {
                ExecuteNonQuery("DELETE FROM event_argument_value WHERE event_id IN " + strWhereString);
                ExecuteNonQuery("DELETE di FROM event_info_map m JOIN event_date_info di ON di.event_date_info_id = m.event_info_id WHERE m.event_id IN " + strWhereString
                    + " AND NOT EXISTS (SELECT 1 FROM event_info_map m2 WHERE m2.event_info_id = di.event_date_info_id AND m2.event_id NOT IN " + strWhereString + ")");
                ExecuteNonQuery("DELETE FROM event_info_map WHERE event_id IN " + strWhereString);          
                return ExecuteNonQuery("DELETE FROM event WHERE event_id IN " + strWhereString);
            }
            else
                return iEvents.Count;
        }


        /// <summary>
        /// Close events.
        /// </summary>
        /// <param name="IDs"></param>
        /// <param name="iClosingUser"></param>
        public virtual void Close(List<long> IDs, int iClosingUser)
        {
            // Ids are closed in batches of 50. For 120 ids the batches hold 50, 50 and 20. The
            // loop ends when Math.Min(50, 120 - 150) gives -30.
            const int iBufferSize = 50;
            List<long> lstIDs = new List<long>(IDs);
            int iProcessed = 0, iTemp;
            while ((iTemp = Math.Min(iBufferSize, lstIDs.Count - iProcessed)) > 0)
            {
                string strWhereString = BuildWhereInSQLString(lstIDs.GetRange(iProcessed, iTemp));
                // Each batch gets its own timestamp, one second ahead of now. The millisecond part
                // goes to server_time_stamp_ms, matching the split used in Update.
                DateTime dt = DateTime.UtcNow.AddSeconds(1);
                string dtString = BuildDateTimeString(dt);
                
                ExecuteNonQuery("UPDATE event SET closed = 1, closed_by_user_id = " + iClosingUser + ", closed_time_stamp = "
                    + dtString + ", server_time_stamp = " + dtString + ", server_time_stamp_ms = "+dt.Millisecond+"  WHERE event_id IN " + strWhereString);
                // Advances by the full batch size. After a short last batch, iProcessed passes the
                // list count, which ends the loop.
                iProcessed += iBufferSize;
            }
        }

        /// <summary>
        /// Release system resources.
        /// </summary>
        public override void Dispose()
        {
            // Cached argument DAOs are disposed before this object's own resources.
            if (_dicArgs != null)
            {
                foreach (EventArgumentValueDAO val in _dicArgs.Values)
                {
                    val.Dispose();
                }
            }
            base.Dispose();
        }
        #endregion
    }
}
