using System;
using System.Collections;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Geo;
using System.Data;
using NLog;

namespace WelmeRel.Tracks.DAO
{
	/// <summary>
	/// Reads fat points using SQL.
	/// </summary>
	public abstract class FatPointReaderDAOSQL : DAOReaderBase
	{
		#region Variables

		string m_strSQL = null;

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		#endregion // Variables

		#region Constructor
		public FatPointReaderDAOSQL ()
		{
		}

		#endregion // Constructor

		#region FatPointReaderDAO Members

		/// <summary>
		/// Get all fat points that belongs to a specific track. 
		/// </summary>
		/// <param name="iTrackInfoId">The unique id of the track.</param>
		/// <returns>A list of FatPoints.</returns>
		public virtual IEnumerable<FatPoint> GetByTrackInfoAndTimeSpan(int iTrackInfoId, DateTime dtStart, DateTime dtStop)
		{
			// The track matches when either its start or its end time lies inside the window, both
			// bounds inclusive; a fat point that starts before and ends after the window is not
			// returned.
			m_strSQL =	"SELECT fp.* " +
						"FROM fat_point fp " +
						"INNER JOIN track_info ti ON ti.track_info_id = fp.track_info_id " +
						"WHERE ti.track_info_id = " + iTrackInfoId + " " +
						"AND (" +
						"fp.start_time BETWEEN " + DAOBase.BuildDateTimeString(dtStart) + " " + 
						"AND " + DAOBase.BuildDateTimeString(dtStop) + " OR " +
						"fp.end_time BETWEEN " + DAOBase.BuildDateTimeString(dtStart) + 
						" AND " + DAOBase.BuildDateTimeString(dtStop) + ")";

			// Execute is iterated only for its rows; m_ToFatPoint reads the current row through
			// the base getters, so it must run inside the loop.
			foreach (IDataReader reader in Execute())
			{
				// Results are produced lazily, so the query runs only when the caller enumerates,
				// and m_strSQL is read at that point; a second call on the same instance before
				// enumeration replaces the query.
				yield return m_ToFatPoint();
			}
		}

		/// <summary>
		/// Get all fat points for a user.
		/// </summary>
		/// <param name="iUserID">The user id.</param>
		/// <returns>A list of FatPoints.</returns>
		public virtual IEnumerable<FatPoint> GetByUserID(int iUserID)
		{
			m_strSQL = "SELECT fp.* " +
					   "FROM fat_point fp " +
					   "INNER JOIN track_info ti ON ti.track_info_id = fp.track_info_id " +
					   "WHERE ti.owner_id = " + iUserID;
			foreach (IDataReader reader in Execute())
			{
				yield return m_ToFatPoint();
			}
		}

		/// <summary>
		/// Get all fat points for a user with a defined timespan interval.
		/// </summary>
		/// <param name="iUserID">The user id.</param>
		/// <param name="dtStart">The start time.</param>
		/// <param name="dtEnd">The end time.</param>
		/// <returns>A list of FatPoints.</returns>
		public virtual IEnumerable<FatPoint> GetByUserID(int iUserID, DateTime dtStart, DateTime dtEnd)
		{
			// Overlap test with exclusive bounds: a point ending exactly at dtStart or starting
			// exactly at dtEnd is excluded.
			m_strSQL = "SELECT fp.* " +
					   "FROM fat_point fp " +
					   "INNER JOIN track_info ti ON ti.track_info_id = fp.track_info_id " +
					   "WHERE ti.owner_id = " + iUserID + " " +
					   "AND fp.end_time > " + DAOBase.BuildDateTimeString(dtStart) + " " +
					   "AND fp.start_time < " + DAOBase.BuildDateTimeString(dtEnd);
			foreach (IDataReader reader in Execute())
			{
				yield return m_ToFatPoint();
			}
		}

		#endregion // FatPointReaderDAO Members

		#region Private methods

		/// <summary>
		/// Maps the reader's current row to a FatPoint; times are rebuilt from a seconds column
		/// plus a separate milliseconds column.
		/// </summary>
		private FatPoint m_ToFatPoint ()
		{
			FatPoint fp = new FatPoint(
				new Position(GetDouble("longitude"), GetDouble("latitude"), GetDouble("altitude")),
				GetUtcDateTimeWithMilliSeconds("start_time", "start_time_ms"), 
				GetUtcDateTimeWithMilliSeconds("end_time", "end_time_ms"), 
				GetDouble("error_radius"), GetInteger("build_dots"), 
				GetLong("fat_point_id"), GetInteger("track_info_id"), 
				GetLong("start_track_data_id"), GetLong("end_track_data_id")
			);

			return fp;
		}

		#endregion // Private methods 

		#region Overrides

		/// <summary>
		/// When overridden by the deriving class, returns the SQL command used to execute the query. 
		/// </summary>
		/// <returns>An SQL command.</returns>
		protected override string GetSqlCommand ()
		{
			return m_strSQL;
		}
		#endregion // Overrides


	}
}
