/*
 * Finds the tracks a post processor still has to handle and pairs each with its logged dirty
 * count. A track qualifies when it has no log row, its log row has a null dirty_count, or this
 * processor's log row holds a dirty_count different from the track's.
 * GetUnprocessedTrackInfoByUserID also adds tracks shared with the users through
 * virtual_track_status. Each public method stores its SQL in m_strSQL and returns the lazy
 * m_Execute, so the query runs only when the result is enumerated. Each row becomes a
 * TrackInfoProcessBag built from the track bag, the processor id and tpp_dirty_count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Privitix.DAO;
using WelmeRel.Tracks;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing.DAO
{
    public abstract class TrackPostProcessorLogReaderDAO : DAOReaderBase
    {
        #region Fields
        private string m_strSQL;
        #endregion Fields

        #region Constructors
        public TrackPostProcessorLogReaderDAO() 
            : base() 
        {
        }
        #endregion Constructors
        
        #region Public Methods
        public IEnumerable<TrackInfoProcessBag> GetUnprocessedTrackInfoByID(IEnumerable<int> iArrTrackInfoID, int iPostProcessorID)
        {
            // The join matches log rows by track id only; the processor id is checked only in the
            // third condition. For a track with dirty_count 5, a log row of this processor holding
            // 4 returns it and one holding 5 does not.
            m_strSQL = "SELECT ti.*, tpp.dirty_count AS tpp_dirty_count FROM track_info ti LEFT JOIN track_post_processor_log tpp ON ti.track_info_id = tpp.track_info_id WHERE (tpp.track_info_id IS NULL OR tpp.dirty_count IS NULL OR ((tpp.dirty_count <> ti.dirty_count) AND tpp.post_processor_id = " + iPostProcessorID + ")) AND ti.track_info_id IN " + DAOBase.BuildWhereInSQLString<int>(iArrTrackInfoID) + " ORDER BY ti.min_time_stamp, ti.min_milliseconds ";
            return m_Execute(iPostProcessorID);
        }

        public IEnumerable<TrackInfoProcessBag> GetUnprocessedTrackInfoByUserID(IEnumerable<int> iArrUserID, DateTime dtFrom, DateTime dtTo, int iPostProcessorID)
        {

            string strSQLFrom = DAOBase.BuildDateTimeString(dtFrom);
            string strSQLTo = DAOBase.BuildDateTimeString(dtTo);

            // Tracks owned by the users. A bound set to MinValue or MaxValue is skipped; otherwise
            // the track's time span must overlap [dtFrom, dtTo].
            string strTrackInfos = "SELECT ti.*, tpp.dirty_count AS tpp_dirty_count FROM track_info ti LEFT JOIN track_post_processor_log tpp ON ti.track_info_id = tpp.track_info_id WHERE ti.owner_id IN " + DAOBase.BuildWhereInSQLString<int>(iArrUserID) +
                                    " AND (tpp.track_info_id IS NULL " +
                                        " OR tpp.dirty_count IS NULL" +
                                        " OR (tpp.dirty_count <> ti.dirty_count AND tpp.post_processor_id = " + iPostProcessorID + "))" +
                                        (dtFrom != DateTime.MinValue ? "AND " + strSQLFrom + " <= ti.max_time_stamp " : "") +
                                        (dtTo != DateTime.MaxValue ? "AND " + strSQLTo + " >= ti.min_time_stamp " : "");

            // Tracks shared with the users: each virtual_track_status row maps a child user to a
            // parent track, and the parent track is returned with the same filters.
            string strVTrackInfos = "SELECT ti.*, tpp.dirty_count AS tpp_dirty_count FROM virtual_track_status vts JOIN track_info ti ON vts.parent_track_info_id = ti.track_info_id LEFT JOIN track_post_processor_log tpp ON ti.track_info_id = tpp.track_info_id WHERE vts.child_user_id IN " + DAOBase.BuildWhereInSQLString<int>(iArrUserID) +
                                    " AND (tpp.track_info_id IS NULL " +
                                    " OR tpp.dirty_count IS NULL" +
                                    " OR (tpp.dirty_count <> ti.dirty_count AND tpp.post_processor_id = " + iPostProcessorID + "))" +
                                    (dtFrom != DateTime.MinValue ? "AND " + strSQLFrom + " <= ti.max_time_stamp " : "") +
                                    (dtTo != DateTime.MaxValue ? "AND " + strSQLTo + " >= ti.min_time_stamp " : "");

            // UNION ALL keeps duplicates, and the ORDER BY sorts the combined rows by track start
            // time.
            m_strSQL = strTrackInfos + " UNION ALL " + strVTrackInfos + " ORDER BY min_time_stamp, min_milliseconds";

            return m_Execute(iPostProcessorID);

        }
        #endregion Public Methods

        #region Protected Methods
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        /// <summary>
        /// Runs GetSqlCommand's current query and builds one bag per row as the caller enumerates.
        /// </summary>
        private IEnumerable<TrackInfoProcessBag> m_Execute(int iPostProcessorID)
        {
            foreach (IDataReader reader in Execute())
            {
                yield return new TrackInfoProcessBag(ReaderToBag(), iPostProcessorID, GetInteger("tpp_dirty_count"));
            }
        }

        /// <summary>
        /// Unlike the gate reader, this passes the row's dirty_count into the bag; it is later
        /// compared with the logged count.
        /// </summary>
        protected TrackInfoBag ReaderToBag()
        {
            TrackInfoBag tibag = new TrackInfoBag(
                this.GetInteger("track_info_id"),
                this.GetInteger("owner_id"),
                this.GetString("track_category_id"),
                this.GetString("Name"),
                this.GetString("Description"),
                this.GetDouble("total_distance"),
                0,
                this.GetBoundingBox(),
                new Position(this.GetDouble("start_longitude"), this.GetDouble("start_latitude")),
                new Position(this.GetDouble("end_longitude"), this.GetDouble("end_latitude")),
                this.GetInteger("dirty_count")
                );

            return tibag;
        }
        #endregion Protected Methods
    }
}
