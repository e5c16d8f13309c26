/*
 * Static entry point that gets the concrete TrackDataDAO from CleanupDAOFactory on each call and
 * returns how many track_data rows it deleted.
 */
using WelmeRel.Cleanup.Providers.DAO;
using WelmeRel.Cleanup.Providers.TrackData.DAO;
using Privitix.DAO;

using NLog;
using log = NLog.LogManager;

namespace WelmeRel.Cleanup.Providers.TrackData
{
  public class TrackDataWriter : BOBase
  {
    public static int RemoveTrackDataByPeriod(int iTrackInfoID, int iCount) 
    {
      TrackDataDAO trackDataDAO = CleanupDAOFactory.GetDAOFactory().GetTrackDataDAO();
      return trackDataDAO.RemoveTrackDataByPeriod(iTrackInfoID, iCount);
    }
  }
}
