using WelmeRel.Cleanup.Providers.DAO;
using Privitix.DAO;
using System;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  /// <summary>
  /// Base for deleting gate_record_latest entries whose gate message is older than a cut-off; a
  /// subclass per database supplies the SQL.
  /// </summary>
  public abstract class GateMessageRecordLatestDAO : DAOBase
  {
    public GateMessageRecordLatestDAO() : base(null)
    {
    }

    /*
     * Removes gate message records by period from gate_record_latest and returns count of deleted rows.
     * 
     * dtPeriod : Remove records whose gate message is older than this period.
     * iCount   : Delete this count of records.
     */
    public abstract int RemoveGateMessageRecordsByPeriod(DateTime dtPeriod, int iCount);
  }
}
