/*
 * Pages a non-deleted track's v6 points on MySQL in time stamp then milliseconds order, using
 * LIMIT offset, count.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Tracks.DAO;
using Privitix;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.v6.DAO
{
	public class TrackDataReaderDAOMySQLV6 : TrackDataReaderDAOSQLV6
	{
		#region ITrackDataReader Members

		public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoId, DateTime dtUtcStart, DateTime dtUtcEnd, long lStartIndex, long lEndIndex, bool bValid)
		{
			// DateTime.MinValue and MaxValue mean unbounded and drop the matching time condition.
			string strStart = dtUtcStart == DateTime.MinValue ? string.Empty : "AND td.time_stamp >= " + BuildDateTimeString(dtUtcStart);
			string strEnd = dtUtcEnd == DateTime.MaxValue ? string.Empty : "AND td.time_stamp <= " + BuildDateTimeString(dtUtcEnd);
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// SELECT * over the join also returns the track_info columns. Start 30 and end 40 give
			// LIMIT 30, 10, which returns rows 31 to 40, so lEndIndex must not be below
			// lStartIndex.
			string strSql = @"SELECT *
					FROM track_data_v6 td
						 INNER JOIN track_info ti 
						   ON ti.track_info_id = td.track_info_id
				   WHERE td.track_info_id = " + iTrackInfoId + @"
						 AND ti.deleted = 0 
						 " + strStart + @"
						 " + strEnd + @"
						 " + strValid + @"
				   ORDER BY td.time_stamp,
							td.milliseconds
				   LIMIT " + lStartIndex + ", " + (lEndIndex - lStartIndex);

			SetSqlCommand(strSql);

			return ExecuteTrackReader();
		}
		#endregion
	}
}
