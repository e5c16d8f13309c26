/*
 * Base SQL reader for track points in the track_data table. Each query method writes its SQL text
 * into one shared field that GetSqlCommand returns, then returns ExecuteTrackReader, which yields
 * one TrackPoint per row. Only tracks whose track_info row is not deleted are read. Longitude and
 * latitude are rounded to five decimals except in the owner query, and results are ordered by time
 * stamp, then milliseconds. Subclasses supply the paged query for their database dialect.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;

namespace WelmeRel.Tracks.DAO
{
    ///<summary>
    ///Returns TrackPoints from history manager
    ///</summary>
    public abstract class TrackDataReaderDAOSQL : DAOReaderBase, ITrackDataReaderDAOSQL
    {

        /// <summary>
        /// Holds the last query set by any method on this instance; each call overwrites it.
        /// </summary>
        private string m_strSQL = null;

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        protected void SetSqlCommand( string strSQL )
        {
            m_strSQL = strSQL;
        }

        #region ITrackDataReaderDAO Members

        /// <summary>
        /// Get the trackdata of a track
        /// </summary>
        /// <param name="iTrackInfoID"></param>
        /// <param name="bValid"></param>
        /// <returns></returns>
        public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int iTrackInfoID, bool bValid )
        {
            m_strSQL =
                "SELECT td.track_data_id, td.track_info_id, ROUND(td.longitude, 5) AS longitude, ROUND(td.latitude, 5) AS latitude, td.altitude, td.heading, td.ground_speed, td.time_stamp, td.milliseconds, td.distance_next, td.valid FROM track_data td JOIN track_info ti ON ti.track_info_id = td.track_info_id " +
                "WHERE td.track_info_id = " + iTrackInfoID + " AND ti.deleted = 0 " + ( bValid ? "AND valid = 1 " : string.Empty ) + "ORDER BY time_stamp, milliseconds";

            return ExecuteTrackReader();
        }

        public IEnumerable<TrackPoint> GetTrackDataByOwner( int iOwner, bool bValid )
        {
            // Reads every point of all non-deleted tracks of the owner, selecting all columns of
            // track_data rather than the rounded column list used by the per-track queries.
            m_strSQL =
                "SELECT td.* FROM track_data td INNER JOIN track_info ti ON ti.track_info_id = td.track_info_id " +
                "WHERE ti.owner_id = " + iOwner + " AND ti.deleted = 0 " + ( bValid ? " AND valid = 1 " : " " ) + "ORDER BY td.time_stamp, td.milliseconds";

            return ExecuteTrackReader();
        }

        /// <summary>
        /// Get track data between a time interval
        /// </summary>
        /// <param name="iTrackInfoID"></param>
        /// <param name="dtUTCStart"></param>
        /// <param name="dtUTCEnd"></param>
        /// <returns></returns>
        public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int iTrackInfoId, DateTime dtUtcStart, DateTime dtUtcEnd, bool bValid )
        {
            string strUtcStart = DAOBase.BuildDateTimeString( dtUtcStart );
            string strUtcEnd = DAOBase.BuildDateTimeString( dtUtcEnd );

            // DateTime.MinValue as start or DateTime.MaxValue as end drops that bound, so passing
            // both reads the whole track, like the two-argument overload but without the valid
            // column.
            m_strSQL =
               "SELECT td.track_data_id, td.track_info_id, round(td.longitude, 5) as longitude, round(td.latitude, 5) as latitude, td.altitude, td.heading, td.ground_speed, td.time_stamp, td.milliseconds, td.distance_next " +
               "FROM track_data td JOIN track_info ti ON ti.track_info_id = td.track_info_id WHERE td.track_info_id = " + iTrackInfoId + " " +
               ( dtUtcStart != DateTime.MinValue ? "AND td.time_stamp >= " + strUtcStart + " " : "" ) +
               ( dtUtcEnd != DateTime.MaxValue ? "AND td.time_stamp <= " + strUtcEnd + " " : "" ) + "AND ti.deleted = 0 " + ( bValid ? "AND td.valid = 1 " : string.Empty ) +
				"ORDER BY td.time_stamp, td.milliseconds ";

            return ExecuteTrackReader();
        }

        #endregion

        /// <summary>
        /// An iterator: Execute runs only when the caller enumerates, so the command must not be
        /// replaced by another call on this instance before then.
        /// </summary>
        protected IEnumerable<TrackPoint> ExecuteTrackReader()
        {
            foreach ( IDataReader dr in Execute() )
            {
                TrackPoint tp = GetTrackPoint();

                yield return tp;
            }
        }


        public abstract IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int iTrackInfoId, DateTime utcStart, DateTime utcStop, long lStartIndex, long lStopIndex, bool bValid );
    }
}
