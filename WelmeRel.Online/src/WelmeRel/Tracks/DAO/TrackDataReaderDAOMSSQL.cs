/*
 * Implements the paged time-window read for SQL Server by selecting the first rows in time order
 * whose ids are not among the rows before the start index.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;

namespace WelmeRel.Tracks.DAO
{
    ///<summary>
    ///Returns TrackPoints from history manager
    ///</summary>
	public class TrackDataReaderDAOMSSQL : TrackDataReaderDAOSQL
	{
		#region ITrackDataReaderDAO Members

		public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int iTrackInfoId, DateTime utcStart, DateTime utcStop, long lStartIndex, long lStopIndex, bool bValid )
		{
            string strUtcStart = DAOBase.BuildDateTimeString( utcStart );
            string strUtcEnd = DAOBase.BuildDateTimeString( utcStop );

            // Page size: start 100 and stop 150 give TOP 50, the rows numbered 101 to 150 in time
            // order.
            long iCount = lStopIndex - lStartIndex;

            // The filter is written once with the XX placeholder so that the outer query and the
            // subquery each get their own aliases; DateTime.MinValue and DateTime.MaxValue leave
            // the start or end of the window open.
            string strSQLBase =
                   "FROM track_data tdXX JOIN track_info tiXX ON tiXX.track_info_id = tdXX.track_info_id WHERE tdXX.track_info_id = " + iTrackInfoId + " " +
                    (utcStart != DateTime.MinValue ? "AND tdXX.time_stamp >= " + strUtcStart + " " : "") +
                    (utcStop != DateTime.MaxValue ? "AND tdXX.time_stamp <= " + strUtcEnd + " " : "") + "AND tiXX.deleted = 0 " + (bValid ? "AND tdXX.valid = 1 " : string.Empty);

            // Regex.Replace swaps every occurrence of XX in the text, not only the aliases.
            string strSQL1 = System.Text.RegularExpressions.Regex.Replace(strSQLBase, "XX", "1");
            // SELECT TOP N
            // FROM track_data td1
            // WHERE td1.track_data_id NOT IN (SELECT TOP M track_data_id FROM track_data td2)
            string strSQL2 = System.Text.RegularExpressions.Regex.Replace(strSQLBase, "XX", "2");

            // With a start index of 0 the subquery is TOP 0 and returns no rows, so NOT IN
            // excludes nothing and the first page is returned.
            string strSQL =
                "SELECT TOP " + iCount + " td1.track_data_id, td1.track_info_id, round(td1.longitude, 5) as longitude, round(td1.latitude, 5) as latitude, td1.altitude, td1.heading, td1.ground_speed, td1.time_stamp, td1.milliseconds, td1.distance_next "
                + strSQL1
                + " AND td1.track_data_id NOT IN (SELECT TOP " + lStartIndex + " td2.track_data_id " + strSQL2 + "ORDER BY td2.time_stamp, td2.milliseconds) "
                + "ORDER BY td1.time_stamp, td1.milliseconds";

            SetSqlCommand( strSQL );

            return ExecuteTrackReader();
		}

		#endregion
	}
}
