/*
 * Deletes up to iCount track_data rows for one track info ID on MySQL using LIMIT and returns the
 * count removed.
 */
using WelmeRel.Cleanup.Providers.DAO;
using Privitix.DAO;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  public class TrackDataDAOMySQL : TrackDataDAO
  {
    public override int RemoveTrackDataByPeriod(int iTrackInfoID, int iCount) 
    {
      return ExecuteNonQuery("DELETE FROM track_data WHERE track_info_id = " + iTrackInfoID + " LIMIT " + iCount);
    }
  }
}
