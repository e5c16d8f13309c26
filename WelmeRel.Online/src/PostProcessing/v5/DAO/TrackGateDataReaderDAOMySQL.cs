/*
 * Reads modified v5 track points from MySQL, skipping deleted rows and returning the _mod values
 * under the plain column names. Rows are ordered by time and cut to an index window with LIMIT,
 * and points are yielded lazily.
 */
using System;
using System.Collections.Generic;

using System.Data;

using Privitix.Geo;
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing.v5.DAO
{
    public class TrackGateDataReaderDAOMySQL : TrackGateDataReaderDAOSQLv5
    {
        public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int[] arrTrackInfoID, DateTime dtFrom, DateTime dtTo,
            long lStartIndex, long lStopIndex, bool bValid, int iPostProcessorID)
        {
            // A null or empty ID array yields no points and runs no query.
            if ((arrTrackInfoID != null) && (arrTrackInfoID.Length > 0))
            {
                // LIMIT takes an offset and a count, so start 10 and stop 50 give LIMIT 10, 40,
                // which returns the 11th to 50th rows.
                strSQL = @"SELECT td.track_info_id, 
						 td.track_data_id,
						 td.latitude_mod AS latitude,
						 td.longitude_mod AS longitude,
						 td.altitude,
						 td.heading_mod AS heading,
						 td.ground_speed_mod AS ground_speed,
						 td.time_stamp,
						 td.milliseconds,
						 td.valid_mod AS valid
					FROM track_data_v5 td 
				   WHERE td.deleted_mod != 1
						 AND td.track_info_id IN " + BuildWhereInSQLString<int>(arrTrackInfoID) + @"
						 " + GetValidWhereStatement(bValid, "td.valid_mod") + @"
						 " + GetStartDateWhereStatement(dtFrom, "td.time_stamp") + @"
						 " + GetEndDateWhereStatement(dtTo, "td.time_stamp") + @"
				   ORDER BY td.time_stamp, td.milliseconds
				   LIMIT " + lStartIndex + ", " + (lStopIndex - lStartIndex);

                foreach (IDataReader dr in Execute())
                    yield return GetTrackPointv5();

            }
        }
    }
}
