/*
 * Same SQL Server paging as the v5 reader, but over track_data_v6. Filtered rows are numbered by
 * ROW_NUMBER in time stamp then milliseconds order, and a numbered range is kept.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Tracks.DAO;
using Privitix;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.v6.DAO
{
	public class TrackDataReaderDAOMSSQLV6 : TrackDataReaderDAOSQLV6
	{
		#region ITrackDataReader Members

		/// <summary>
		/// MSSQL paging for v6. As in the MySQL variant, rows lStartIndex (0 based) up to, not
		/// including, lEndIndex are returned: row numbers lStartIndex + 1 to lEndIndex.
		/// </summary>
		public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime dtUtcStart, DateTime dtUtcEnd, long lStartIndex, long lEndIndex, bool bValid)
		{
			// Fragments start with AND so they can follow the fixed track condition.
			// DateTime.MinValue or MaxValue drops that bound.
			string strStart = dtUtcStart == DateTime.MinValue ? string.Empty : "AND td.time_stamp >= " + BuildDateTimeString(dtUtcStart);
			string strEnd = dtUtcEnd == DateTime.MaxValue ? string.Empty : "AND td.time_stamp <= " + BuildDateTimeString(dtUtcEnd);
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// Only td2 columns, meaning track data plus RowNumber, are returned. Start 100 and end
			// 150 give BETWEEN 101 AND 150, which is fifty rows.
			string strSql = @"SELECT td2.*
					FROM (SELECT td.*, ROW_NUMBER() OVER (ORDER BY td.time_stamp, td.milliseconds) AS 'RowNumber'
							FROM track_data_v6 td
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
