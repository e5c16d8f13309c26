/*
 * Reads and writes rows of gate_event, keyed by the 64-bit gate_event_id. Property setters write
 * columns of the loaded row. The int ID and LoadByID paths throw, so all loading goes through
 * LoadByLongID or LoadCurrent. The time span is kept as two timestamp-plus-millisecond column
 * pairs, which MakeFalse resets. The bulk methods delete rows by user, by rule, or by age in
 * limited batches.
 */
using System;
using Privitix.DAO;
using System.Data.Common;
using Privitix.Geo;

namespace WelmeRel.Online.Event.DAO
{
    public abstract class GateEventWriterDAOSQL : DAOItem
    {
        private const string GATE_EVENT = "gate_event";

        /// <summary>
        /// Create a new GeofenceEventWriterDAO
        /// </summary>
        public GateEventWriterDAOSQL()
            : base(GATE_EVENT, PoolingMode.SingleRow)
        {
        }

        /// <summary>
        /// Pooled, as an open event is loaded from its row (LoadByDict), until its DataSet is read.
        /// </summary>
        protected override bool DisablePoolingOnDataSetAccess
        {
            get { return true; }
        }

        /// <summary>
        /// Sealed, so subclasses cannot bring back loading by int id; any call throws.
        /// </summary>
        public sealed override void LoadByID(int iID)
        {
            throw new InvalidOperationException("Use LoadByLongID instead");
        }

        public virtual void LoadByLongID(long longID)
        {
            // Unlike LoadCurrent, this passes the table name to Fill.
            Fill("SELECT * FROM " + GATE_EVENT + " WHERE gate_event_id = " + longID, GATE_EVENT);
        }

        /// <summary>
        /// The ID, this is an unused column in the databse but implemented for GateDAOItem / DAOItem consistency reasons.
        /// </summary>
        public override int ID
        {
            get
            {
                throw new NotImplementedException("Use LongID instead!");
            }
        }

        /// <summary>
        /// The system wide unique ID of this event.
        /// </summary>
        public long LongID
        {
            get { return GetLong("gate_event_id"); }
        }

        /// <summary>
        /// The ID of the message that triggered this event.
        /// </summary>
        public long GateMessageId
        {
            get { return GetLong("msg_id"); }
            set { SetLong("msg_id", value); }
        }

        /// <summary>
        /// The userId of the user that caused this event.
        /// </summary>
        public int UserId
        {
            get
            {
                return GetInteger("user_id");
            }
            set
            {
                SetInteger("user_id", value);
            }
        }
        public int EventExpressionEvaluatorID
        {
            get { return GetInteger("gate_event_expression_evaluator_id"); }
            // This setter uses SetIntegerNull, while the other integer setters use SetInteger.
            set { SetIntegerNull("gate_event_expression_evaluator_id", value); }
        }
        public int ApplicationID
        {
            get { return GetInteger("application_id"); }
            set { SetInteger("application_id", value); }
        }

        public EventStage Stage
        {
            get { return (EventStage)GetInteger("stage"); }
            set { SetInteger("stage", (int)value); }
        }

        public BoundingBox BoundingBox
        {
            get { return GetBoundingBox(); }
            set
            {
                // Writes MaxTime and then MinTime, each split into a timestamp column and a
                // milliseconds column. The getter rebuilds the box through GetBoundingBox.
                SetUtcDateTimeWithMilliseconds("max_time_stamp", "max_milliseconds", value.MaxTime);
                SetUtcDateTimeWithMilliseconds("min_time_stamp", "min_milliseconds", value.MinTime);
            }
        }

        public void MakeFalse()
        {
            // Sets both ends to DateTime.MinValue. Once saved, such a row has a max_time_stamp
            // below any later cutoff passed to RemoveOldGateEvents.
            SetUtcDateTimeWithMilliseconds("min_time_stamp", "min_milliseconds", DateTime.MinValue);
            SetUtcDateTimeWithMilliseconds("max_time_stamp", "max_milliseconds", DateTime.MinValue);
        }

        public bool IsScheduled
        {
            get { return GetBool("scheduled"); }
            set { SetBool("scheduled", value); }
        }

        public string FunctionState
        {
            get { return GetString("function_state"); }
            set { SetString("function_state", value); }
        }
        public string Namespace
        {
            get { return GetString("namespace"); }
            set { SetString("namespace", value); }
        }

        public string NotifierGroup
        {
            get { return GetString("notifier_group"); }
            set { SetString("notifier_group", value); }
        }
        
        public long UIEventID
        {
            get { return GetLong("ui_event_id"); }
            set { SetLong("ui_event_id", value); }
        }

        #region Extra Methods
        public virtual void LoadCurrent(int iUserID, int iExpressionEvaluatorID)
        {
            // Filters only by evaluator and user. Note the argument order, user first, which is
            // the reverse of EventWriterDAOSQL.LoadCurrent.
            string strSQL = "SELECT ge.* FROM gate_event ge " +
                "WHERE ge.gate_event_expression_evaluator_id = " + iExpressionEvaluatorID + 
                " AND ge.user_id = " + iUserID;
            Fill(strSQL);
        }

        public void RemoveEventsByUser(int iUserID)
        {
            // Deletes every gate event of the user with no row limit.
            ExecuteNonQuery("DELETE FROM gate_event WHERE user_id = " + iUserID);
        }

        public void RemoveEventsByRule(int iRuleID)
        {
            // Deletes every gate event of the rule with no row limit.
            ExecuteNonQuery("DELETE FROM gate_event WHERE gate_event_expression_evaluator_id = " + iRuleID);
        }

        /// <summary>
        /// Deletes at most iCount gate events last touched (max_time_stamp) before dtUTC, and
        /// returns the number deleted.
        /// </summary>
        public int RemoveOldGateEvents(DateTime dtUTC, int iCount)
        {
            // The text from DAOBase.TopLimit goes both after DELETE and at the end of the
            // statement, with different flags. dtUTC fills the ? placeholder. Because the
            // comparison is strict, a row whose max_time_stamp equals dtUTC is kept.
            return ExecuteNonQuery("DELETE " + DAOBase.TopLimit(iCount, true, true) + " FROM gate_event WHERE max_time_stamp < ? " + DAOBase.TopLimit(iCount, false), dtUTC);
        }
        #endregion
        #region Implementation of DAOItem
        /// <summary>
        /// Always returns null; assignments are ignored.
        /// </summary>
        public override string BOType
        {
            get { return null; }
            set { }
        }

        #endregion
    }
}
