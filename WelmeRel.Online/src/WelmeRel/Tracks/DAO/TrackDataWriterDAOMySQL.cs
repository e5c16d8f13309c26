/*
 * Calls CleanupGateMessages for the track first. It then deletes the track's track_data rows in
 * LIMIT batches of 250 and sleeps 10 ms between batches until a delete removes no rows.
 */
using System.Threading;

namespace WelmeRel.Tracks.DAO
{
	internal class TrackDataWriterDAOMySQL : TrackDataWriterDAOSQL 
	{
        public override void CleanTrackInfo(int iTrackInfoID)
        {
            CleanupGateMessages(iTrackInfoID);
            string strDelete = "DELETE FROM track_data WHERE track_info_id = " + iTrackInfoID + " LIMIT " + BatchSize;
            while (ExecuteNonQuery(strDelete) > 0)
            {
                Thread.Sleep(BatchSleep);
            }
        }
	}
}
