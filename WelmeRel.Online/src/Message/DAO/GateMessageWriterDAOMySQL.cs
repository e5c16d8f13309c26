/*
 * MySQL variant that bounds deletes with LIMIT and deletes only gate_message rows, selected by
 * user or track data id.
 */
namespace WelmeRel.Online.Message.DAO
{
    using Privitix.DAO;
    using System;
    using System.Collections.Generic;

    public class GateMessageWriterDAOMySQL : GateMessageWriterDAOSQL
    {
        public GateMessageWriterDAOMySQL()
        {
        }

        public override int RemoveGateMessages(int iUserID, int iCount)
        {
            return base.ExecuteNonQuery("DELETE FROM gate_message WHERE user_id = " + iUserID + " LIMIT " + iCount);
        }

        public override int RemoveGateMessageRecords(int iMsgFieldID, int iCount)
        {
            return base.ExecuteNonQuery("DELETE FROM gate_message_record WHERE msg_field_id = " + iMsgFieldID + " LIMIT " + iCount);
        }

        public override int RemoveGateMessagesByPeriod(List<long> lstTrackDataIDs, DateTime dtPeriod, int iCount)
        {
            // An empty or null list becomes IN (0). dtPeriod equal to MaxValue drops the time
            // filter, and iCount equal to -1 drops LIMIT. For example, ids 4 and 9, no period and
            // count 100 give an IN list plus LIMIT 100.
            return base.ExecuteNonQuery("DELETE FROM gate_message WHERE track_data_id IN " + ((lstTrackDataIDs != null) && (lstTrackDataIDs.Count > 0) ? DAOBase.BuildWhereInSQLString<long>(lstTrackDataIDs) : "(0)") + " " + ((dtPeriod != DateTime.MaxValue) ? ("AND server_time_stamp < " + DAOBase.BuildDateTimeString(dtPeriod) + " ") : "") + ((iCount != -1) ? ("LIMIT " + iCount) : ""));
        }
    }
}
