/*
 * Pages a non-deleted track's v5 points on MySQL in time stamp then milliseconds order, using
 * LIMIT offset, count.
 */
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Tracks.DAO;

namespace WelmeRel.Tracks.v5.DAO
{
	public class TrackDataReaderDAOMySQL : TrackDataReaderDAOSQL
	{
		#region ITrackDataReader Members

		public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoId, DateTime dtUtcStart, DateTime dtUtcEnd, long lStartIndex, long lEndIndex, bool bValid)
		{
			string strStart = dtUtcStart == DateTime.MinValue ? string.Empty : "AND td.time_stamp >= " + BuildDateTimeString(dtUtcStart);
			string strEnd = dtUtcEnd == DateTime.MaxValue ? string.Empty : "AND td.time_stamp <= " + BuildDateTimeString(dtUtcEnd);
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// SELECT * over the join also returns the track_info columns. LIMIT skips lStartIndex
			// rows and takes lEndIndex minus lStartIndex rows, so start 0 and end 20 return the
			// first 20 rows. Callers must keep lEndIndex at or above lStartIndex.
			string strSql = @"SELECT *
					FROM track_data_v5 td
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
