/*
 * Deletes up to iCount track_data rows for one track info ID on SQL Server using DELETE TOP and
 * returns the count removed.
 */
using WelmeRel.Cleanup.Providers.DAO;
using Privitix.DAO;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  public class TrackDataDAOMSSQL : TrackDataDAO
  {      
    public override int RemoveTrackDataByPeriod(int iTrackInfoID, int iCount)
    {                        
      return ExecuteNonQuery("DELETE TOP(" + iCount + ") FROM track_data WHERE track_info_id = " + iTrackInfoID);
    }
  }
}
