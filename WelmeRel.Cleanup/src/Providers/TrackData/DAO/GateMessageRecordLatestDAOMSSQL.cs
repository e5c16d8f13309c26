/*
 * Deletes at most iCount gate_record_latest rows whose gate message, reached through
 * gate_message_record, has a server_time_stamp before dtPeriod.
 */
using WelmeRel.Cleanup.Providers.DAO;
using Privitix.DAO;
using System;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  public class GateMessageRecordLatestDAOMSSQL : GateMessageRecordLatestDAO
  {
    public override int RemoveGateMessageRecordsByPeriod(DateTime dtPeriod, int iCount)    
    {
      return 
        ExecuteNonQuery("DELETE TOP(" + iCount + ") grl " +
                        "FROM gate_record_latest grl " +
                        "JOIN gate_message_record gmr ON gmr.msg_rec_id = grl.msg_rec_id " +
                        "JOIN gate_message gm ON gm.msg_id = gmr.msg_id " +
                        "WHERE gm.server_time_stamp < " + BuildDateTimeString(dtPeriod));
    }
  }
}
