/*
 * Deletes gate_message rows for the given track data IDs in one MySQL statement.
 */
using WelmeRel.Cleanup.Providers.DAO;
using Privitix.DAO;
using System;
using System.Collections.Generic;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  public class GateMessageDAOMySQL : GateMessageDAO
  {
    public override int RemoveGateMessagesByPeriod(List<long> lstTrackDataIDs, DateTime dtPeriod, int iCount)   
    {
      return
        ExecuteNonQuery("DELETE FROM gate_message " +
                        "WHERE track_data_id IN " + (lstTrackDataIDs != null && lstTrackDataIDs.Count > 0 ? BuildWhereInSQLString(lstTrackDataIDs) : "(0)") + " " +
                        (dtPeriod != DateTime.MaxValue ? "AND server_time_stamp < " + BuildDateTimeString(dtPeriod) + " " : "") +
                        (iCount != -1 ? "LIMIT " + iCount : ""));
    }
  }
}
