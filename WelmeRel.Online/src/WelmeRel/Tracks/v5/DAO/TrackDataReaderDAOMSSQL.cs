/*
 * Pages a non-deleted track's v5 points on SQL Server. The filtered rows are numbered with
 * ROW_NUMBER in time stamp then milliseconds order, and a numbered range is kept.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Tracks.DAO;
using Privitix;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.v5.DAO
{
	public class TrackDataReaderDAOMSSQL : TrackDataReaderDAOSQL
	{
		#region ITrackDataReader Members

		/// <summary>
		/// As in the MySQL version, rows start (0 based) up to, not including, end are returned:
		/// row numbers start + 1 to end, so start 0, end 20 returns 20 rows.
		/// </summary>
		public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime dtUtcStart, DateTime dtUtcEnd, long lStartIndex, long lEndIndex, bool bValid)
		{
			// Each optional fragment begins with AND so it can follow the fixed track condition.
			// DateTime.MinValue or MaxValue leaves that time bound out.
			string strStart = dtUtcStart == DateTime.MinValue ? string.Empty : "AND td.time_stamp >= " + BuildDateTimeString(dtUtcStart);
			string strEnd = dtUtcEnd == DateTime.MaxValue ? string.Empty : "AND td.time_stamp <= " + BuildDateTimeString(dtUtcEnd);
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// The outer select keeps only td2 columns, meaning track data plus RowNumber, and no
			// track_info columns. Start 40 and end 60 give BETWEEN 41 AND 60. An end at or below
			// the start, such as 40 and 40, gives BETWEEN 41 AND 40 and returns no rows.
			string strSql = @"SELECT td2.*
					FROM (SELECT td.*, ROW_NUMBER() OVER (ORDER BY td.time_stamp, td.milliseconds) AS 'RowNumber'
							FROM track_data_v5 td
								 INNER JOIN track_info ti 
								   ON ti.track_info_id = td.track_info_id
						   WHERE td.track_info_id = " + iTrackInfoID + @"
								 AND ti.deleted = 0
								 " + strStart + @"
								 " + strEnd + @"
								 " + strValid + @") td2
				   WHERE td2.RowNumber BETWEEN " + (lStartIndex + 1) + " AND " + lEndIndex;

			SetSqlCommand(strSql);

			return ExecuteTrackReader();
		}
		#endregion
	}
}
