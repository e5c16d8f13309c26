/*
 * Deletes the stored results of a processed track in two statements: first the fat_point rows of
 * the track, then the track_info_mod rows that the given post processor wrote for that track.
 */
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Provides low-level database operations for FatFreakPostProcessor
    /// </summary>
    public class FatFreakPostProcessorDAOSQL : DAOSearch
    {
        /// <summary>
        /// Constructor for FatFreakPostProcessorDAOSQL
        /// </summary>
        public FatFreakPostProcessorDAOSQL()
        {
        }

        public void DeleteProcessedTrack(TrackInfoProcessBag tipBag, int iPostProcessorID)
        {
            string sqlStr;
            sqlStr = "DELETE FROM fat_point WHERE track_info_id = " + tipBag.TrackInfoBag.ID;
            ExecuteNonQuery(sqlStr);
            // Unlike the fat_point delete above, this one is limited to iPostProcessorID, so
            // modification rows of other post processors on the same track remain.
            sqlStr = "DELETE FROM track_info_mod WHERE track_info_id = " + tipBag.TrackInfoBag.ID +
                " AND post_processor_id = " + iPostProcessorID;
            ExecuteNonQuery(sqlStr);
        }
    }
}
