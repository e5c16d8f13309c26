/*
 * MySQL counterpart: deletes a track's points from track_data_v5 with LIMIT 250 per statement,
 * repeating after a 10 ms pause until a delete removes nothing.
 */
using Privitix.DAO;
using Privitix.Geo;
using System.Threading;

namespace WelmeRel.Tracks.v5.DAO
{
    #region mysql impolementation

    class TrackDataWriterDAOMySQLV5 : WelmeRel.Tracks.DAO.TrackDataWriterDAOBase
    {
        public override void CleanTrackInfo(int iTrackInfoID)
        {
            string strSQL = "DELETE FROM track_data_v5 WHERE track_info_id = " + iTrackInfoID + " LIMIT " + 250;
            while (ExecuteNonQuery(strSQL) > 0)
			{
				Thread.Sleep(10);
			}
        }
    }	

    #endregion mysql impolementation
}
