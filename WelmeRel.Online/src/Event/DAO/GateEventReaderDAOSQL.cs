using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DAO for GeofetEvent-class that reads data from SQL database.
    /// </summary>
    public abstract class GateEventReaderDAOSQL : DAOReaderBase
    {
        protected string m_strSQL;

        /// <summary>
        /// Returns all existing geofence events for users in iUserIDs.
        /// iEventExpressionEvaluator : only get events caused by this event expression evaluator
        /// </summary>
        /// <param name="iExpressionEvaluatorID"></param>
        /// <param name="lStart"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public IEnumerable<GateEvent> GetPendingEvents(IEnumerable<int> iUserIDs, int iEventExpressionEvaluator, long lStart, int iCount)
        {
            // An empty user list becomes "(-1)", so the IN clause is still valid SQL and matches
            // no user.
            string strInClause = BuildWhereInSQLString(iUserIDs);
            if (strInClause == null)
            {
                strInClause = "(-1)";
            }

            m_strSQL = "SELECT u.user_id AS u_user_id, u.username AS u_username, u.name AS u_name, u.email AS u_email, "
                + "gu.longitude AS gu_longitude, gu.latitude AS gu_latitude, gu.ground_speed AS gu_ground_speed, "
                + "gu.altitude AS gu_altitude, gu.heading AS gu_heading, gu.time_stamp AS gu_time_stamp, gu.device_activity AS gu_device_activity "
                + ", gu.last_transport AS gu_last_transport, e.* "
                + "FROM gate_event e JOIN users u ON e.user_id = u.user_id JOIN gate_user gu ON u.user_id = gu.user_id "
                + "WHERE e.gate_event_expression_evaluator_id = " + iEventExpressionEvaluator
                + " AND e.user_id IN " + strInClause + " AND e.stage IN " + BuildWhereInSQLString(new int[] { (int)EventStage.New, (int)EventStage.Pending })
                + " ORDER BY e.gate_event_id DESC";
            return ExecuteGateEventReader(lStart, iCount, -1);
        }

        private const string SQL_SELECT_EVENTS = "SELECT u.user_id AS u_user_id, u.username AS u_username, u.name AS u_name, u.email AS u_email, "
            + "gu.longitude AS gu_longitude, gu.latitude AS gu_latitude, gu.ground_speed AS gu_ground_speed, "
            + "gu.altitude AS gu_altitude, gu.heading AS gu_heading, gu.time_stamp AS gu_time_stamp, gu.device_activity AS gu_device_activity "
            + ", gu.last_transport AS gu_last_transport, e.* "
            + "FROM gate_event e JOIN users u ON e.user_id = u.user_id JOIN gate_user gu ON u.user_id = gu.user_id ";

        /// <summary>
        /// Events of the users in iUserIDs that start at or after dtTimeStamp.
        /// </summary>
        public IEnumerable<GateEvent> GetGateEvent(int iApplicationId, DateTime dtTimeStamp, IEnumerable<int> iUserIDs, long lStartIndex, int iCount, bool bAscending)
        {
            // -1 keeps the IN list valid SQL when the view has no users.
            List<object> lstValues = new List<object> { iApplicationId, dtTimeStamp };
            string strInClause = "-1";
            foreach (int iUserID in iUserIDs)
            {
                strInClause += ",?";
                lstValues.Add(iUserID);
            }
            m_strSQL = SQL_SELECT_EVENTS
                + "WHERE e.application_id = ? AND e.min_time_stamp >= ? AND e.user_id IN (" + strInClause + ")"
                + " ORDER BY e.gate_event_id " + (bAscending ? "ASC" : "DESC");
            return ExecuteGateEventReader(lStartIndex, iCount, -1, lstValues.ToArray());
        }

        /// <summary>
        /// Events of the evaluator whose span overlaps utcStart..utcEnd; iUserID 0 means all users.
        /// </summary>
        public IEnumerable<GateEvent> GetGateEvent(int iApplicationId, long lStartIndex, int iCount, DateTime utcStart, DateTime utcEnd, int iEventExpressionEvaluatorID, int iUserID, bool bAscending)
        {
            List<object> lstValues = new List<object> { iApplicationId, iEventExpressionEvaluatorID, utcEnd, utcStart };
            m_strSQL = SQL_SELECT_EVENTS
                + "WHERE e.application_id = ? AND e.gate_event_expression_evaluator_id = ? AND e.min_time_stamp <= ? AND e.max_time_stamp >= ?";
            if (iUserID != 0)
            {
                m_strSQL += " AND e.user_id = ?";
                lstValues.Add(iUserID);
            }
            m_strSQL += " ORDER BY e.gate_event_id " + (bAscending ? "ASC" : "DESC");
            return ExecuteGateEventReader(lStartIndex, iCount, -1, lstValues.ToArray());
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        /// <summary>
        /// Rows sharing one gate event id are collapsed into a single GateEvent, and lStartIndex
        /// counts distinct events. An event is yielded only when a row with a different id appears,
        /// or after the loop for the last one. iIndex counts the events yielded in the loop, and the
        /// read stops once it reaches iCount.
        /// </summary>
        protected virtual IEnumerable<GateEvent> ExecuteGateEventReader(long lStartIndex, int iCount, int iStateID, params object[] arrValues)
        {
            MessageFieldReader mfr = MessageFieldReader.GetReader();

            long lCurrentID = 0;
            int iCurrentUserID = 0;
            int iCurrentStage = 0;
            GateUserBag? userBag = null;
            BoundingBox bb = null;
            bool bIsScheduled = false;
            int iIndex = 0;
            // Using GateEventID to check the actual Events out of multipile GateStates. 
            long lGateEventID = 0;
            // The variable count is uncomfortable, but it still useful to address if the query try to read more than the requested value.
            long lCount = -1;

            foreach (var reader in Execute(arrValues))
            {
                if (iCount != -1 && iIndex >= iCount)
                {
                    break;
                }
                // lCount starts at -1, so the first distinct event id gets index 0.
                if (lGateEventID == 0 || lGateEventID != GetLong("gate_event_id"))
                {
                    lGateEventID = GetLong("gate_event_id");
                    lCount++;
                }

                if (lCount >= lStartIndex)
                {
                    // The first row in range fills the current event's values and is not yielded
                    // yet.
                    if (lCurrentID == 0)
                    {
                        userBag = new GateUserBag(
                        GetInteger("u_user_id"),
                        GetString("u_username"),
                        GetString("u_name"),
                        string.Empty, //fields are not used
                        string.Empty,  //fields are not used
                        GetString("gu_last_transport"),
                        GetString("u_email"),
                        GetUtcDateTime("gu_device_activity"),
                        GetTrackPoint("gu_"),
                        null);
                        lCurrentID = GetLong("gate_event_id");
                        iCurrentUserID = GetInteger("u_user_id");
                        iCurrentStage = GetInteger("stage");
                        bb = GetBoundingBox();
                        bIsScheduled = GetBool("scheduled");
                    }
                    // A new event id means the previous event is complete. It is yielded, and this
                    // row then becomes the current event.
                    if (lCurrentID == 0 || lCurrentID != GetLong("gate_event_id"))
                    {
                        yield return new GateEvent(
                        lCurrentID,
                        userBag.Value,
                        string.Empty,
                        (EventStage)iCurrentStage,
                        bb,
                        bIsScheduled);
                        iIndex++;

                        userBag = new GateUserBag(
                        GetInteger("u_user_id"),
                        GetString("u_username"),
                        GetString("u_name"),
                        string.Empty, //fields are not used
                        string.Empty,  //fields are not used
                        GetString("gu_last_transport"),
                        GetString("u_email"),
                        GetUtcDateTime("gu_device_activity"),
                        GetTrackPoint("gu_"),
                        null);
                        lCurrentID = GetLong("gate_event_id");
                        iCurrentUserID = GetInteger("u_user_id");
                        iCurrentStage = GetInteger("stage");
                        bb = GetBoundingBox();
                        bIsScheduled = GetBool("scheduled");
                    }
                }
            }
            // Emits the last collected event, which no following row closed.
            if (lCurrentID != 0 && iIndex != iCount)
            {
                yield return new GateEvent(
                        lCurrentID,
                        userBag.Value,
                        string.Empty,
                        (EventStage)iCurrentStage,
                        bb,
                        bIsScheduled);
            }
        }
    }
}
