/*
 * Reads modified v5 track points from SQL Server, skipping rows flagged as deleted and returning
 * the _mod values under the plain column names. Rows are ordered by time and cut to an index
 * window. Results are yielded lazily, one point per result row, so the query runs only when the
 * sequence is enumerated.
 */
using System;
using System.Collections.Generic;

using System.Data;

using Privitix.Geo;
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing.v5.DAO
{
    public class TrackGateDataReaderDAOMSSQL : TrackGateDataReaderDAOSQLv5
    {
        public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int[] arrTrackInfoID, DateTime dtFrom, DateTime dtTo, 
            long lStartIndex, long lStopIndex, bool bValid, int iPostProcessorID)
        {
            // ROW_NUMBER starts at 1, so the zero-based window maps to BETWEEN start+1 AND stop;
            // for example, start 10 and stop 50 give rows 11 to 50.
            strSQL = @"SELECT td2.*
					FROM (SELECT td.track_info_id, 
								 td.track_data_id,
								 td.latitude_mod AS latitude,
								 td.longitude_mod AS longitude,
								 td.altitude,
								 td.heading_mod AS heading,
								 td.ground_speed_mod AS ground_speed,
								 td.time_stamp,
								 td.milliseconds,
								 td.valid_mod AS valid,
								 ROW_NUMBER() OVER (ORDER BY td.time_stamp, td.milliseconds) AS 'RowNumber'
							FROM track_data_v5 td 
						   WHERE td.deleted_mod != 1
								 AND td.track_info_id IN " + BuildWhereInSQLString<int>(arrTrackInfoID) + @"
								 " + GetValidWhereStatement(bValid, "td.valid_mod") + @"
								 " + GetStartDateWhereStatement(dtFrom, "td.time_stamp") + @"
								 " + GetEndDateWhereStatement(dtTo, "td.time_stamp") + @") td2
				   WHERE td2.RowNumber BETWEEN " + (lStartIndex + 1) + " AND " + lStopIndex;


            foreach (IDataReader dr in Execute())
                yield return GetTrackPointv5();
        }
    }	
}
