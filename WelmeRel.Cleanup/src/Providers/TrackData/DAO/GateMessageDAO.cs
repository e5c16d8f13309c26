using WelmeRel.Cleanup.Providers.DAO;
using Privitix.DAO;
using System;
using System.Collections.Generic;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  /// <summary>
  /// Base for deleting gate messages by track data; a subclass per database supplies the SQL. The
  /// null connection string is passed unchanged to DAOBase.
  /// </summary>
  public abstract class GateMessageDAO : DAOBase
  {
    public GateMessageDAO() : base(null)
    {
    }

    /*
     * Removes gate messages for track data IDs by period from gate_message and returns count of deleted rows.
     * 
     * lstTrackDataIDs  : Only remove gate messages that relate to track data in list.
     * dtPeriod         : Remove gate messages older than this period.
     * iCount           : Delete this count of gate message records.
     */
    public abstract int RemoveGateMessagesByPeriod(List<long> lstTrackDataIDs, DateTime dtPeriod, int iCount);
  }
}
