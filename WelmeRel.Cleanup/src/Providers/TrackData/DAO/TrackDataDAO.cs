using WelmeRel.Cleanup.Providers.DAO;
using Privitix.DAO;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  /// <summary>
  /// Base for batched deletion of track_data rows belonging to one track info ID.
  /// </summary>
  public abstract class TrackDataDAO : DAOBase
  {
    public TrackDataDAO() : base(null)
    {
    }

    /*
     * Removes track data with specified track info ID from track_data and returns count of deleted rows.
     * 
     * iTrackInfoID : Delete track data for this track info ID.
     * iCount       : Delete this count of track data records.
     */
    public abstract int RemoveTrackDataByPeriod(int iTrackInfoID, int iCount);
  }
}
