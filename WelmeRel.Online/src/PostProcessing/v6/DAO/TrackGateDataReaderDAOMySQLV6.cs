/*
 * Reads post-processed track points for several tracks from the v6 table in MySQL, skipping rows
 * marked deleted, optionally filtering on validity and a time window, and returns one page in time
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing.v6.DAO
{
    public class TrackGateDataReaderDAOMySQLV6 : TrackGateDataReaderDAOSQLV6
	{
        
        public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int[] arrTrackInfoID, DateTime dtFrom, DateTime dtTo, long lStartIndex, long lStopIndex, bool bValid, int iPostProcessorID )
        {
            // As an iterator, this check and the query run only once the caller starts
            // enumerating; a null or empty id list yields no points.
            if ( arrTrackInfoID == null || arrTrackInfoID.Length == 0)
                yield break;

            // LIMIT takes an offset and a count: start 10 and stop 30 give LIMIT 10, 20, which are
            // rows 11 to 30 in time order.
            strSQL =
                @"SELECT td.track_info_id, 
						 td.sequence_num,
						 td.latitude_mod AS latitude,
						 td.longitude_mod AS longitude,
						 td.altitude,
						 td.heading_mod AS heading,
						 td.ground_speed_mod AS ground_speed,
						 td.time_stamp,
						 td.milliseconds,
						 td.valid_mod AS valid
					FROM track_data_v6 td 
				   WHERE td.deleted_mod != 1
						 AND td.track_info_id IN " + DAOBase.BuildWhereInSQLString<int>( arrTrackInfoID ) + @"
						 " + GetValidWhereStatement( bValid, "td.valid_mod" ) + @"
						 " + GetStartDateWhereStatement( dtFrom, "td.time_stamp" ) + @"
						 " + GetEndDateWhereStatement( dtTo, "td.time_stamp" ) + @"
				   ORDER BY td.time_stamp, td.milliseconds
				   LIMIT " + lStartIndex + @", " + ( lStopIndex - lStartIndex );

            foreach ( IDataReader dr in Execute() )
            {
                TrackPoint tp = GetTrackPointV6();

                yield return tp;
            }
        }
    }
}
