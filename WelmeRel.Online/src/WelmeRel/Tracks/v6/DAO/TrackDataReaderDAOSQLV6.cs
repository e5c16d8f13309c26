/*
 * Shared base for v6 track readers, mirroring the v5 base over track_data_v6. Each query method
 * builds SQL that excludes deleted tracks and optionally invalid points, stores it in one field,
 * and returns a lazy sequence that maps rows with GetTrackPointV6. Subclasses supply only the
 * database-specific indexed paging and pass their SQL through SetSqlCommand. The stored SQL is
 * read only when a sequence is enumerated, so each result must be consumed before the next query
 * method is called on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Privitix;
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Tracks.DAO;

namespace WelmeRel.Tracks.v6.DAO
{
	public abstract class TrackDataReaderDAOSQLV6 : DAOReaderBase
									 , ITrackDataReaderDAOSQL
	{
		/// <summary>
		/// Latest SQL built by a query method, returned to the base class by GetSqlCommand. It is
		/// null until a query method or SetSqlCommand sets it.
		/// </summary>
		private string m_strSQL = null;
		protected TrackDataReaderDAOSQLV6() : base()
		{
		}

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		protected void SetSqlCommand(string strSQL)
		{
			m_strSQL = strSQL;
		}

		#region ITrackDataReader Members

		public abstract IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime dtUtcStart, DateTime dtUtcEnd, long lStartIndex, long lEndIndex, bool bValid);

		public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, bool bValid)
		{
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// sequence_num takes the place of the v5 track_data_id, both as a selected column and
			// as the last sort key. This keeps ties between equal time stamps in a repeatable
			// order.
			m_strSQL = @"SELECT td.track_info_id, 
						 td.sequence_num,
						 td.latitude AS latitude,
						 td.longitude AS longitude,
						 td.altitude,
						 td.heading AS heading,
						 td.ground_speed,
						 td.time_stamp,
						 td.milliseconds,
						 td.valid
					FROM track_data_v6 td
						 INNER JOIN track_info ti
						   ON ti.track_info_id = td.track_info_id
				   WHERE td.track_info_id = " + iTrackInfoID + @" 
						 AND ti.deleted = 0
						 " + strValid + @"
				   ORDER BY td.time_stamp, 
							td.milliseconds,
							td.sequence_num";

			return ExecuteTrackReader();
		}

		public IEnumerable<TrackPoint> GetTrackDataByOwner(int iOwner, bool bValid)
		{
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// Selects by ti.owner_id, so all non-deleted tracks of the owner are merged into one
			// time order.
			m_strSQL = @"SELECT td.track_info_id, 
						 td.sequence_num,
						 td.latitude,
						 td.longitude,
						 td.altitude,
						 td.heading,
						 td.ground_speed,
						 td.time_stamp,
						 td.milliseconds,
						 td.valid
					FROM track_data_v6 td
						 INNER JOIN track_info ti 
						   ON ti.track_info_id = td.track_info_id
				   WHERE ti.owner_id = " + iOwner + @"
						 AND ti.deleted = 0
						 " + strValid + @"
				   ORDER BY td.time_stamp, 
							td.milliseconds,
							td.sequence_num";

			return ExecuteTrackReader();
		}

		public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime dtUtcStart, DateTime dtUtcEnd, bool bValid)
		{
			string strStart = dtUtcStart == DateTime.MinValue ? string.Empty : "AND td.time_stamp >= " + BuildDateTimeString(dtUtcStart);
			string strEnd = dtUtcEnd == DateTime.MaxValue ? string.Empty : "AND td.time_stamp <= " + BuildDateTimeString(dtUtcEnd);
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// ti.deleted comes after the optional fragments. Because each fragment begins with
			// AND, any mix of empty and filled fragments still yields a valid WHERE.
			m_strSQL = @"SELECT td.track_info_id, 
						 td.sequence_num,
						 td.latitude,
						 td.longitude,
						 td.altitude,
						 td.heading,
						 td.ground_speed,
						 td.time_stamp,
						 td.milliseconds,
						 td.valid
					FROM track_data_v6 td
						 INNER JOIN track_info ti 
						   ON ti.track_info_id = td.track_info_id
				   WHERE td.track_info_id = " + iTrackInfoID + @"
						 " + strStart + @"
						 " + strEnd + @"
						 " + strValid + @"
						 AND ti.deleted = 0 
				   ORDER BY td.time_stamp, 
							td.milliseconds,
							td.sequence_num";

			return ExecuteTrackReader();
		}

		protected IEnumerable<TrackPoint> ExecuteTrackReader()
		{
			// Deferred until enumeration, Execute then runs the stored SQL, and one point is
			// yielded through GetTrackPointV6 for each row.
			foreach (IDataReader drd in Execute())
			{
				yield return GetTrackPointV6();
			}
		}
		#endregion

	}
}
