/*
 * Removes a track's points from track_data_v5 on SQL Server in batches of at most 250 rows. It
 * sleeps 10 ms between deletes and stops when a delete affects no rows.
 */
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.v5.DAO
{
    #region mssql implementation

    class TrackDataWriterDAOMSSQLV5 : WelmeRel.Tracks.DAO.TrackDataWriterDAOBase
    {
        public override void CleanTrackInfo(int iTrackInfoID)
        {
            string strSQL = "DELETE TOP(" + 250 + ") FROM track_data_v5 WHERE track_info_id = " + iTrackInfoID;
            while (ExecuteNonQuery(strSQL) > 0)
			{
				System.Threading.Thread.Sleep(10);
			}
        }
    }

    #endregion mssql implementation
}
