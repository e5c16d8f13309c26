/*
 * Calls CleanupGateMessages for the track first. It then deletes the track's track_data rows in
 * TOP batches of 250 and sleeps 10 ms between batches until a delete removes no rows.
 */
using System.Threading;

namespace WelmeRel.Tracks.DAO
{
	internal class TrackDataWriterDAOMSSQL : TrackDataWriterDAOSQL 
	{
        public override void CleanTrackInfo(int iTrackInfoID)
        {
            CleanupGateMessages(iTrackInfoID);
            string strDelete = "DELETE TOP(" + BatchSize + ") FROM track_data WHERE track_info_id = " + iTrackInfoID;
            while (ExecuteNonQuery(strDelete) > 0)
            {
                Thread.Sleep(BatchSleep);
            }
        }
	}
}
