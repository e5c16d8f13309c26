/*
 * Reads track summaries and track points for one post processor, preferring that processor's
 * modified copy of a track over the original. GetTrackInfoByUser and GetTrackInfoById each build a
 * UNION ALL query. Its first half returns undeleted track_info rows that have no track_info_mod
 * row for the processor. Its second half returns the track_info_mod rows for that processor. Each
 * method stores its SQL in strSQL, which GetSqlCommand hands to the base reader's Execute. All
 * three public methods are iterators, so the SQL is built and run only when the result is first
 * enumerated. ReaderToBag turns the current row into a TrackInfoBag, scaling its distance by the
 * owner's odometer factor, which is cached per owner for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Privitix.DAO;
using WelmeRel.Tracks;
using WelmeRel.Online.Accumulator;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing.DAO
{
    public abstract class TrackGateDataReaderDAOSQL : Privitix.DAO.DAOReaderBase
    {
        #region Fields
        /// <summary>
        /// Holds the query of the most recent call; GetSqlCommand returns it, so it has to be
        /// assigned before Execute is enumerated.
        /// </summary>
        protected string strSQL = null;
        /// <summary>
        /// Cache of odometers by owner id. A null value is stored when the owner has no Odometer
        /// accumulator, so the accumulator lookup runs once per owner either way.
        /// </summary>
        private Dictionary<int, Odometer> m_dctOdometers = new Dictionary<int, Odometer>();
        #endregion Fields

        #region Constructors

        public TrackGateDataReaderDAOSQL() : base() 
        {
        }
        #endregion Constructors

        /// <summary>
        /// A MinValue dtFrom or MaxValue dtTo turns that bound off. Otherwise a track is returned
        /// when its [min, max] time span overlaps [dtFrom, dtTo]. For example, a track from 10:00
        /// to 11:00 with dtFrom 10:30 and dtTo 12:00 passes, since 10:30 &lt;= 11:00 and 12:00
        /// &gt;= 10:00.
        /// </summary>
        public IEnumerable<TrackInfoBag> GetTrackInfoByUser(IEnumerable<int> iArrUserId, DateTime dtFrom, DateTime dtTo, int iPostProcessorID)
        {
            string strSelUserIDs = DAOBase.BuildWhereInSQLString<int>(iArrUserId);
            string strSQLFrom = DAOBase.BuildDateTimeString(dtFrom);
            string strSQLTo = DAOBase.BuildDateTimeString(dtTo);

            // The LEFT JOIN with "tim.track_info_id IS NULL" keeps only originals that lack a
            // modified row for this processor, and the second SELECT supplies the modified rows.
            // {0} is the IN list and {1} the processor id. The final ORDER BY uses the shared
            // aliases and sorts the whole union by start time.
            strSQL = "SELECT ti.track_info_id, ti.description, ti.owner_id, " +
                             "ti.track_category_id, users.name, " +
                             "ti.min_longitude, ti.max_longitude, ti.min_latitude, ti.max_latitude, ti.min_altitude, ti.max_altitude, " +
                             "ti.min_time_stamp AS min_time_stamp, ti.min_milliseconds AS min_milliseconds, ti.max_time_stamp, ti.max_milliseconds, " +
                             "ti.total_distance, ti.start_latitude, ti.start_longitude, ti.end_latitude, ti.end_longitude " +
                      "FROM track_info ti JOIN users on ti.owner_id = users.user_id " + string.Format("LEFT JOIN track_info_mod tim ON ti.track_info_id = tim.track_info_id AND tim.post_processor_id = {1} WHERE ti.deleted = 0 AND ti.owner_id IN {0} AND tim.track_info_id IS NULL ", strSelUserIDs, iPostProcessorID) + (dtFrom != DateTime.MinValue ? ("AND " + strSQLFrom + " <= ti.max_time_stamp ") : " ") + (dtTo != DateTime.MaxValue ? ("AND " + strSQLTo + " >= ti.min_time_stamp ") : " ") +
                      // Combine with processed trackInfo
                      "UNION ALL " +
                      "SELECT tim.track_info_id, tim.description, tim.owner_id, tim.track_category_id, users.name, tim.min_longitude, tim.max_longitude, tim.min_latitude, tim.max_latitude, tim.min_altitude, tim.max_altitude, tim.min_time_stamp AS min_time_stamp, tim.min_milliseconds AS min_milliseconds, tim.max_time_stamp, tim.max_milliseconds, tim.total_distance, tim.start_latitude, tim.start_longitude, tim.end_latitude, tim.end_longitude FROM track_info_mod tim JOIN track_info ti ON ti.track_info_id = tim.track_info_id JOIN users ON ti.owner_id = users.user_id " + string.Format("WHERE ti.deleted = 0 AND ti.owner_id IN {0} AND tim.post_processor_id = {1} ", strSelUserIDs, iPostProcessorID) + (dtFrom != DateTime.MinValue ? ("AND " + strSQLFrom + " <= tim.max_time_stamp ") : " ") + (dtTo != DateTime.MaxValue ? ("AND " + strSQLTo + " >= tim.min_time_stamp ") : " ") +
                      "ORDER BY min_time_stamp, min_milliseconds";

            // The loop variable is not read; ReaderToBag takes its values from the base reader's
            // current row.
            foreach (IDataReader reader in Execute())
            {
                yield return ReaderToBag();
            }
        }

        /// <summary>
        /// Same union as GetTrackInfoByUser but selected by track id and with no time filter. In
        /// the second half the user name comes from joining users on tim.owner_id.
        /// </summary>
        public IEnumerable<TrackInfoBag> GetTrackInfoById(IEnumerable<int> iArrTrackInfo, int iPostProcessorID)
        {
            string strTrackInfo = DAOBase.BuildWhereInSQLString<int>(iArrTrackInfo);
            strSQL = "SELECT ti.track_info_id, ti.description, ti.owner_id, " +
                             "ti.track_category_id, users.name, " +
                             "ti.min_longitude, ti.max_longitude, ti.min_latitude, ti.max_latitude, ti.min_altitude, ti.max_altitude, " +
                             "ti.min_time_stamp AS min_time_stamp, ti.min_milliseconds AS min_milliseconds, ti.max_time_stamp, ti.max_milliseconds, " +
                             "ti.total_distance, ti.start_latitude, ti.start_longitude, ti.end_latitude, ti.end_longitude " +
                      "FROM track_info ti JOIN users ON ti.owner_id = users.user_id " + string.Format("LEFT JOIN track_info_mod tim ON ti.track_info_id = tim.track_info_id AND tim.post_processor_id = {1} WHERE ti.deleted = 0 AND ti.track_info_id IN {0} AND tim.track_info_id IS NULL UNION ALL SELECT tim.track_info_id, tim.description, tim.owner_id, tim.track_category_id, users.name, tim.min_longitude, tim.max_longitude, tim.min_latitude, tim.max_latitude, tim.min_altitude, tim.max_altitude, tim.min_time_stamp AS min_time_stamp, tim.min_milliseconds AS min_milliseconds, tim.max_time_stamp, tim.max_milliseconds, tim.total_distance, tim.start_latitude, tim.start_longitude, tim.end_latitude, tim.end_longitude FROM track_info_mod tim JOIN users ON tim.owner_id = users.user_id INNER JOIN track_info ti ON ti.track_info_id = tim.track_info_id WHERE ti.deleted = 0 AND tim.track_info_id IN {0} AND tim.post_processor_id = {1} ", strTrackInfo, iPostProcessorID) +
                      "ORDER BY min_time_stamp, min_milliseconds";

            foreach (IDataReader reader in Execute())
            {
                yield return ReaderToBag();
            }
        }

        /// <summary>
        /// Post-processed points of tracks in the old storage: the rows the post processor wrote
        /// to track_data_mod, without the deleted ones, in time order. As in the v5 and v6
        /// readers, rows lStartIndex up to (not including) lStopIndex of the result are returned.
        /// </summary>
        public virtual IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int[] arrTrackInfoID, DateTime dtFrom, DateTime dtTo,
            long lStartIndex, long lStopIndex, bool bValid, int iPostProcessorID)
        {
            // A null or empty id array yields an empty sequence without touching the database.
            if ((arrTrackInfoID == null) || (arrTrackInfoID.Length == 0))
                yield break;

            // Values are positional and must follow the order of the ? placeholders: the processor
            // id first, then each track id, then dtFrom and dtTo when those filters are added.
            List<object> lstValues = new List<object>();
            lstValues.Add(iPostProcessorID);
            StringBuilder sbTrackInfoIDs = new StringBuilder();
            foreach (int iTrackInfoID in arrTrackInfoID)
            {
                // One placeholder per id, comma separated; three ids give "?,?,?".
                sbTrackInfoIDs.Append(sbTrackInfoIDs.Length == 0 ? "?" : ",?");
                lstValues.Add(iTrackInfoID);
            }

            strSQL = "SELECT tdm.track_info_id, tdm.track_data_id, tdm.latitude, tdm.longitude, tdm.altitude, " +
                             "tdm.heading, tdm.ground_speed, tdm.time_stamp, tdm.milliseconds, tdm.valid " +
                      "FROM track_data_mod tdm " +
                      "WHERE tdm.deleted != 1 AND tdm.post_processor_id = ? AND tdm.track_info_id IN (" + sbTrackInfoIDs + ") ";
            // With bValid only points flagged valid = 1 are read.
            if (bValid)
                strSQL += "AND tdm.valid = 1 ";
            // Unlike the track info queries, these bounds apply to each point's own time stamp and
            // are inclusive.
            if (dtFrom != DateTime.MinValue)
            {
                strSQL += "AND tdm.time_stamp >= ? ";
                lstValues.Add(dtFrom);
            }
            if (dtTo != DateTime.MaxValue)
            {
                strSQL += "AND tdm.time_stamp <= ? ";
                lstValues.Add(dtTo);
            }
            strSQL += "ORDER BY tdm.time_stamp, tdm.milliseconds";

            // Paging is done while reading: rows before lStartIndex are read and skipped, and
            // reading stops at lStopIndex. For example, start 2 and stop 5 yield rows 2, 3 and 4.
            // A stop index not above the start index yields nothing.
            long lIndex = 0;
            foreach (IDataReader reader in Execute(lstValues.ToArray()))
            {
                if (lIndex >= lStopIndex)
                    break;
                // The post-increment compares the current index before advancing it.
                if (lIndex++ >= lStartIndex)
                    yield return GetTrackPoint();
            }
        }

        /// <summary>
        /// The first row seen for an owner triggers an accumulator lookup, and the first Odometer
        /// found is used. A total of 1000 with a DistanceFactor of 1.02 becomes 1020; without an
        /// odometer the stored total is kept. The two 0 arguments are passed as constants rather
        /// than read from the row.
        /// </summary>
        protected TrackInfoBag ReaderToBag()
        {
            int iOwnerId = this.GetInteger("owner_id");
            double totalDist = this.GetDouble("total_distance");

            if (!m_dctOdometers.ContainsKey(iOwnerId))
            {
                AccumulatorReader reader = new AccumulatorReader();
                var accums = new List<Accumulator.Accumulator>(reader.GetByUserID(iOwnerId));
                Odometer odo = accums.Find(acc => acc is Odometer) as Odometer;
                m_dctOdometers.Add(iOwnerId, odo);
            }

            var odometer = m_dctOdometers[iOwnerId];

            if(odometer != null)
            {
                totalDist *= odometer.DistanceFactor;
            }

            return new TrackInfoBag(
                this.GetInteger("track_info_id"),
                iOwnerId,
                this.GetString("track_category_id"),
                this.GetString("name"),
                this.GetString("description"),
                totalDist,
                0,
                this.GetBoundingBox(),
                new Position(this.GetDouble("start_longitude"), this.GetDouble("start_latitude")),
                new Position(this.GetDouble("end_longitude"), this.GetDouble("end_latitude")),
                0
                );
        }

        /// <summary>
        /// Returns whatever query the last public method stored.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return strSQL;
        }
    }
}
