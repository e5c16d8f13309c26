/*
 * Deletes gate messages and their records on SQL Server. The nested MsgID reader first collects
 * the target message ids. Records are deleted by those ids before the messages themselves. TOP(n)
 * bounds row counts, and the single MsgID instance is created on first use and reused, with its
 * query text replaced on each call.
 */
namespace WelmeRel.Online.Message.DAO
{
    using Privitix.DAO;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public class GateMessageWriterDAOMSSQL : GateMessageWriterDAOSQL
    {
        /// <summary>
        /// Created lazily by the removal methods and reused across calls.
        /// </summary>
        private MsgID m_msgID = null;

        public GateMessageWriterDAOMSSQL()
        {
        }

        public override int RemoveGateMessages(int iUserID, int iCount)
        {
            if (this.m_msgID == null)
            {
                this.m_msgID = new MsgID();
            }
            // Copying into a list runs the id query to completion before any delete, and the ids
            // are needed for two statements.
            List<long> msgIDs = new List<long>(this.m_msgID.GetMsgIDs(iUserID, iCount));
            if (msgIDs.Count > 0)
            {
                string strIDs = DAOBase.BuildWhereInSQLString<long>(msgIDs);
                // Records go first; only the gate_message delete count is returned.
                base.ExecuteNonQuery("DELETE FROM gate_message_record WHERE msg_id IN " + strIDs);
                return base.ExecuteNonQuery("DELETE FROM gate_message WHERE msg_id IN " + strIDs);
            }
            return 0;
        }

        public override int RemoveGateMessageRecords(int iMsgFieldID, int iCount)
        {
            // TOP(iCount) removes at most that many rows per call, so clearing a larger set needs
            // repeated calls.
            return base.ExecuteNonQuery("DELETE TOP(" + iCount + ") FROM gate_message_record WHERE msg_field_id = " + iMsgFieldID);
        }

        /// <summary>
        /// Message ids are chosen by track data id only. An empty or null list yields no ids, and
        /// the method returns 0.
        /// </summary>
        public override int RemoveGateMessagesByPeriod(List<long> lstTrackDataIDs, DateTime dtPeriod, int iCount)
        {
            if (this.m_msgID == null)
            {
                this.m_msgID = new MsgID();
            }
            int Result = 0;
            List<long> msgIDs = new List<long>(this.m_msgID.GetMsgIDs(lstTrackDataIDs));
            if ((msgIDs != null) && (msgIDs.Count > 0))
            {
                try
                {
                    base.ExecuteNonQuery("DELETE FROM gate_message_record WITH (ROWLOCK) WHERE msg_id IN " + DAOBase.BuildWhereInSQLString<long>(msgIDs));
                }
                catch (ExecuteDBException exception)
                {
                    // When the record delete fails with that specific SQL Server error number, it
                    // removes the matching gate_record_latest rows and retries. Other
                    // ExecuteDBException cases are caught, and the message delete still runs.
                    if ((exception.InnerException != null) && (exception.InnerException is SqlException))
                    {
                        SqlException se = exception.InnerException as SqlException;
                        if (se.Number == 0x223)
                        {
                            base.ExecuteNonQuery("DELETE grl FROM gate_record_latest grl JOIN gate_message_record gr ON gr.msg_rec_id = grl.msg_rec_id WHERE gr.msg_id IN " + DAOBase.BuildWhereInSQLString<long>(msgIDs));
                            base.ExecuteNonQuery("DELETE FROM gate_message_record WITH (ROWLOCK) WHERE msg_id IN " + DAOBase.BuildWhereInSQLString<long>(msgIDs));
                        }
                    }
                }
                Result = base.ExecuteNonQuery("DELETE FROM gate_message WITH (ROWLOCK) WHERE msg_id  IN " + DAOBase.BuildWhereInSQLString<long>(msgIDs));
            }
            return Result;
        }

        /// <summary>
        /// The query text lives in sqlCommandString, which GetSqlCommand hands to the base Execute.
        /// Both iterators are lazy, so the text is set only when enumeration starts.
        /// </summary>
        private class MsgID : DAOReaderBase
        {
            private int m_iUserID;
            private int m_iCount;
            private string sqlCommandString;

            public IEnumerable<long> GetMsgIDs(int iUserID, int iCount)
            {
                this.m_iUserID = iUserID;
                this.m_iCount = iCount;
                this.sqlCommandString = string.Concat(new object[] { "SELECT TOP(", this.m_iCount, ") msg_id FROM gate_message WHERE user_id = ", this.m_iUserID });
                foreach (IDataReader reader in this.Execute())
                {
                    yield return base.GetLong("msg_id");
                }
            }

            public IEnumerable<long> GetMsgIDs(List<long> lstTrackDataIDs)
            {
                this.m_lstTrackDataIDs = lstTrackDataIDs;
                // A null or empty list yields an empty sequence without running a query.
                if ((this.m_lstTrackDataIDs != null) && (this.m_lstTrackDataIDs.Count > 0))
                {
                    this.sqlCommandString = "SELECT msg_id FROM gate_message WHERE track_data_id IN " + DAOBase.BuildWhereInSQLString<long>(this.m_lstTrackDataIDs);
                    foreach (IDataReader reader in base.Execute())
                    {
                        yield return base.GetLong("msg_id");
                    }
                }
            }

            protected override string GetSqlCommand()
            {
                return this.sqlCommandString;
            }

            private List<long> m_lstTrackDataIDs = null; 
        }
    }
}
