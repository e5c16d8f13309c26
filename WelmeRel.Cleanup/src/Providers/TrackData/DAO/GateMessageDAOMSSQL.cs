/*
 * Deletes the gate messages tied to a set of track data IDs on SQL Server. It first reads their
 * msg_id values through the nested MsgID reader, then removes the matching gate_message_record
 * rows and then the gate_message rows.
 */
using WelmeRel.Cleanup.Providers.DAO;
using Privitix.DAO;
using System;
using System.Collections.Generic;
using System.Data;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  public class GateMessageDAOMSSQL : GateMessageDAO
  {
    public override int RemoveGateMessagesByPeriod(List<long> lstTrackDataIDs, DateTime dtPeriod, int iCount)    
    {
      if (m_msgID == null)
        m_msgID = new MsgID();

      int count = 0;
      
      // Copying into a List runs the lazy reader to completion before any delete starts, and the
      // same IDs feed both IN clauses.
      List<long> lstMsgIDs = new List<long>(m_msgID.GetMsgIDs(lstTrackDataIDs));

      if (lstMsgIDs != null && lstMsgIDs.Count > 0)
      {
        ExecuteNonQuery("DELETE FROM gate_message_record WITH (ROWLOCK) " +
                        "WHERE msg_id IN " + BuildWhereInSQLString(lstMsgIDs));

        // Only the gate_message delete count is returned; rows removed from gate_message_record
        // are not counted.
        count = ExecuteNonQuery("DELETE FROM gate_message WITH (ROWLOCK) " +
                                "WHERE msg_id  IN " + BuildWhereInSQLString(lstMsgIDs));
      }

      return count;                             
    }

    private MsgID m_msgID = null;

    private class MsgID : DAOReaderBase
    {      
      public IEnumerable<long> GetMsgIDs(List<long> lstTrackDataIDs)
      {         
        // Stored first because GetSqlCommand builds its IN clause from this field.
        m_lstTrackDataIDs = lstTrackDataIDs;

        foreach (IDataReader dataReader in Execute())
        {         
          yield return GetLong("msg_id");
        }
      }

      protected override string GetSqlCommand()
      {        
        return "SELECT msg_id FROM gate_message WHERE track_data_id IN " + BuildWhereInSQLString(m_lstTrackDataIDs);
      }

      private List<long> m_lstTrackDataIDs = null;
    }
  }
}
