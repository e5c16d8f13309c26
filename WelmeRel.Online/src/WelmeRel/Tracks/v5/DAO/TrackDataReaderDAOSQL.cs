/*
 * Shared base for v5 track readers. Each query method composes SQL over track_data_v5 joined to
 * track_info, excluding deleted tracks and optionally invalid points, stores it, and returns a
 * lazy sequence that runs it. Database-specific subclasses supply only indexed paging, while the
 * whole-track, time-window and per-owner queries are shared. The SQL lives in one field that is
 * read only once the sequence is enumerated. Each result must therefore be enumerated before
 * another query method is called on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Privitix;
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Tracks.DAO;

namespace WelmeRel.Tracks.v5.DAO
{
	public abstract class TrackDataReaderDAOSQL : DAOReaderBase
									  , ITrackDataReaderDAOSQL
	{
		/// <summary>
		/// Holds the SQL of the latest query method, which GetSqlCommand hands to the base class.
		/// It stays null until a query method or SetSqlCommand runs.
		/// </summary>
		private string m_strSQL = null;
		protected TrackDataReaderDAOSQL() : base()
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

		public abstract IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime dtUtcStart, DateTime dtUtcEnd, long lStartIndex, long lEndIndex, bool bValid);

		public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, bool bValid)
		{
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// track_data_id breaks ties between points with equal time stamp and milliseconds, so
			// the order is repeatable.
			m_strSQL = @"SELECT td.track_info_id, 
						 td.track_data_id,
						 td.latitude AS latitude,
						 td.longitude AS longitude,
						 td.altitude,
						 td.heading AS heading,
						 td.ground_speed,
						 td.time_stamp,
						 td.milliseconds,
						 td.valid
					FROM track_data_v5 td
						 INNER JOIN track_info ti
						   ON ti.track_info_id = td.track_info_id
				   WHERE td.track_info_id = " + iTrackInfoID + @" 
						 AND ti.deleted = 0
						 " + strValid + @"
				   ORDER BY td.time_stamp, 
							td.milliseconds,
							td.track_data_id";

			return ExecuteTrackReader();
		}

		public IEnumerable<TrackPoint> GetTrackDataByOwner(int iOwner, bool bValid)
		{
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			// Filters on ti.owner_id, so points from every non-deleted track of the owner come
			// back merged into one time order.
			m_strSQL = @"SELECT td.track_info_id, 
						 td.track_data_id,
						 td.latitude,
						 td.longitude,
						 td.altitude,
						 td.heading,
						 td.ground_speed,
						 td.time_stamp,
						 td.milliseconds,
						 td.valid
					FROM track_data_v5 td
						 INNER JOIN track_info ti 
						   ON ti.track_info_id = td.track_info_id
				   WHERE ti.owner_id = " + iOwner + @"
						 AND ti.deleted = 0
						 " + strValid + @"
				   ORDER BY td.time_stamp, 
							td.milliseconds,
							td.track_data_id";

			return ExecuteTrackReader();
		}

		public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime dtUtcStart, DateTime dtUtcEnd, bool bValid)
		{
			string strStart = dtUtcStart == DateTime.MinValue ? string.Empty : "AND td.time_stamp >= " + BuildDateTimeString(dtUtcStart);
			string strEnd = dtUtcEnd == DateTime.MaxValue ? string.Empty : "AND td.time_stamp <= " + BuildDateTimeString(dtUtcEnd);
			string strValid = bValid ? "AND td.valid = 1" : string.Empty;

			m_strSQL = @"SELECT td.track_info_id, 
						 td.track_data_id,
						 td.latitude,
						 td.longitude,
						 td.altitude,
						 td.heading,
						 td.ground_speed,
						 td.time_stamp,
						 td.milliseconds,
						 td.valid
					FROM track_data_v5 td
						 INNER JOIN track_info ti 
						   ON ti.track_info_id = td.track_info_id
				   WHERE td.track_info_id = " + iTrackInfoID + @"
						 " + strStart + @"
						 " + strEnd + @"
						 " + strValid + @"
						 AND ti.deleted = 0 
				   ORDER BY td.time_stamp, 
							td.milliseconds,
							td.track_data_id";

			return ExecuteTrackReader();
		}

		protected IEnumerable<TrackPoint> ExecuteTrackReader()
		{
			// The iterator body runs only when enumeration starts, so Execute is called then. One
			// point is yielded through GetTrackPointv5 for each row it produces.
			foreach (IDataReader drd in Execute())
			{
				yield return GetTrackPointv5();
			}
		}
	}
}
