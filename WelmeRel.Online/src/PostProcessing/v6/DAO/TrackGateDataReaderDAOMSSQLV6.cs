using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Data;
using Privitix.Geo;
using Privitix.DAO;
using Privitix.Directory;

namespace WelmeRel.Online.PostProcessing.v6.DAO
{
    /// <summary>
    /// DAO for track data
    /// </summary>
	public class TrackGateDataReaderDAOMSSQLV6 : TrackGateDataReaderDAOSQLV6
	{

        /// <summary>
        /// Returns rows lStartIndex to lStopIndex in time order, with lStartIndex exclusive and
        /// lStopIndex inclusive, so start 0 and stop 50 gives rows 1 to 50. The track id, validity
        /// and time filters are applied before numbering, so indexes count only matching points.
        /// </summary>
        public override IEnumerable<TrackPoint> GetTrackDataByTrackInfoId( int[] arrTrackInfoID, DateTime dtFrom, DateTime dtTo, long lStartIndex, long lStopIndex, bool bValid, int iPostProcessorID )
        {
			//-- MS SQL SERVER 2005 ONLY!
			//-- This scripts makes a derived table consisting of a column called RowNumber that generates the row number for each record.
			//-- Using this rownumber we can fetch any arbitrary sub-set of rows, specifying the start index and endindex.

			strSQL =
					  @"SELECT td2.*
					FROM (SELECT td.track_info_id, 
								 td.sequence_num,
								 td.latitude_mod AS latitude,
								 td.longitude_mod AS longitude,
								 td.altitude,
								 td.heading_mod AS heading,
								 td.ground_speed_mod AS ground_speed,
								 td.time_stamp,
								 td.milliseconds,
								 td.valid_mod AS valid,
								 ROW_NUMBER() OVER (ORDER BY td.time_stamp, td.milliseconds) AS 'RowNumber'
							FROM track_data_v6 td 
						   WHERE td.deleted_mod != 1
								 AND td.track_info_id IN " + DAOBase.BuildWhereInSQLString<int>( arrTrackInfoID ) + @"
								 " + GetValidWhereStatement( bValid, "td.valid_mod" ) + @"
								 " + GetStartDateWhereStatement( dtFrom, "td.time_stamp" ) + @"
								 " + GetEndDateWhereStatement( dtTo, "td.time_stamp" ) + @") td2
				   WHERE td2.RowNumber BETWEEN " + ( lStartIndex + 1 ) + @" AND " + lStopIndex;

            // The loop yields one point per row as the reader advances, so nothing runs until the
            // caller enumerates, and results must be consumed before the reader moves on.
            foreach ( IDataReader dr in Execute() )
            {
                // The row is read from the current reader position, so this call must stay inside
                // the loop.
                TrackPoint tp = GetTrackPointV6();

                yield return tp;
            }
        }
    }
}
