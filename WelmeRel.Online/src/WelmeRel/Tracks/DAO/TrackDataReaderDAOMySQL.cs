/*
 * Builds and runs a MySQL query for one page of a non-deleted track's points, rounding coordinates
 * to five decimals and ordering by time stamp then milliseconds. DateTime.MinValue and MaxValue
 * leave the time bounds out. The SQL is handed to the base class with SetSqlCommand and run
 * through ExecuteTrackReader.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Tracks.DAO;
using Privitix;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.DAO
{
	public class TrackDataReaderDAOMySQL : TrackDataReaderDAOSQL
	{
		public TrackDataReaderDAOMySQL() : base()
		{
		}

		public override System.Collections.Generic.IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoId, DateTime utcStart, DateTime utcStop, long lStartIndex, long lStopIndex, bool bValid)
		{
			string startTimeString = BuildDateTimeString(utcStart);
			string endTimeString = BuildDateTimeString(utcStop);

			// The page size is the difference of the two indexes. For example, start 20 and stop
			// 50 give LIMIT 20,30, which returns rows 21 to 50.
			long iLimit = lStopIndex - lStartIndex;
			string strSql = "SELECT td.track_data_id, td.track_info_id, round(td.longitude, 5) as longitude, round(td.latitude, 5) as latitude, td.altitude, td.heading, td.ground_speed, td.time_stamp, td.milliseconds, td.distance_next " +
					   "FROM track_data td " +
					   "JOIN track_info ti ON ti.track_info_id = td.track_info_id " +
					   "WHERE td.track_info_id = " + iTrackInfoId + " " +
					   (utcStart != DateTime.MinValue ? "AND td.time_stamp >= " + startTimeString + " " : "") +
					   (utcStop != DateTime.MaxValue ? "AND td.time_stamp <= " + endTimeString + " " : "") +
					   "AND ti.deleted = 0 " +
					   (bValid ? "AND td.valid = 1 " : System.String.Empty) +
					   "ORDER BY td.time_stamp, td.milliseconds LIMIT " + lStartIndex + "," + iLimit;

			SetSqlCommand(strSql);

			return ExecuteTrackReader();
		}
	}
}
