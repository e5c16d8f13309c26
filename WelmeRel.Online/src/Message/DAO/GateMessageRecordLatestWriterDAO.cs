/*
 * Deletes one user's rows from gate_record_latest_v2, optionally within a time window, and returns
 * the statement's scalar result converted to int.
 */
namespace WelmeRel.Online.Message.DAO
{
    using Privitix.DAO;
    using System;

    public abstract class GateMessageRecordLatestWriterDAO : DAOBase
    {
        public GateMessageRecordLatestWriterDAO() : base(null)
        {
        }

        public virtual int RemoveGateRecordLatestByPeriod(int iUserID, DateTime dtFrom, DateTime dtTo)
        {
            // MinValue and MaxValue mean an open bound. For example, passing only a real dtTo
            // gives user_id plus time_stamp <= dtTo.
            string sqlCommand = "DELETE FROM gate_record_latest_v2 WHERE user_id = " + iUserID + ((dtFrom != DateTime.MinValue) ? (" AND time_stamp >= " + BuildDateTimeString(dtFrom)) : "") + ((dtTo != DateTime.MaxValue) ? (" AND time_stamp <= " + BuildDateTimeString(dtTo)) : "");
            return Convert.ToInt32(this.ExecuteScalar(sqlCommand));
        }
    }
}
