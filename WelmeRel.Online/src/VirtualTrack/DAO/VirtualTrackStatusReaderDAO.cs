/*
 * Reads virtual_track_status rows joined to track_info to find which child or parent users share
 * tracks in a time window, and which status rows are out of date. Each public method builds its
 * SQL into m_strSqlCommand and then enumerates Execute(). GetSqlCommand returns that string, so
 * this field is the only state the query builders share with the inherited reader. A status row
 * counts as dirty when its clean_count differs from its parent track's dirty_count.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;

namespace WelmeRel.Online.VirtualTrack.DAO
{
	public class VirtualTrackStatusReaderDAO : DAOReaderBase
	{
		#region Fields 

		/// <summary>
		/// Iterator methods assign this only when enumeration starts, not when they are called, so
		/// the value reflects whichever enumeration began last.
		/// </summary>
		private string m_strSqlCommand;

		#endregion

		#region Public methods 

		/// <summary>
		/// Returns true as soon as the first matching row arrives, and false if the reader yields
		/// nothing. A DateTime.MinValue dtTo drops the upper-bound clause, and a DateTime.MaxValue
		/// dtFrom drops the lower-bound clause.
		/// </summary>
		public bool IsPeriodDirty(int iChildUserID, DateTime dtFrom, DateTime dtTo)
		{
			m_strSqlCommand = "SELECT vts.* FROM virtual_track_status vts " +
				"JOIN track_info ti ON ti.track_info_id = vts.parent_track_info_id " +
				"WHERE vts.child_user_id = " + iChildUserID + " " +
				(dtTo != DateTime.MinValue ? "AND ti.min_time_stamp <= " + DAOBase.BuildDateTimeString(dtTo) + " " : "") +
				(dtFrom != DateTime.MaxValue ? "AND ti.max_time_stamp >= " + DAOBase.BuildDateTimeString(dtFrom) + " " : "") +
				"AND vts.clean_count <> ti.dirty_count";

			foreach (IDataReader dr in Execute())
				return true;

			return false;
		}

		/// <summary>
		/// Uses the same filter as IsPeriodDirty without the dirty test, so clean rows come back
		/// too. Rows are mapped lazily as the caller enumerates.
		/// </summary>
		public IEnumerable<VirtualTrackStatusBag> GetStatusByChildUser(int iChildUserID, DateTime dtFrom, DateTime dtTo)
		{
			m_strSqlCommand = "SELECT vts.* FROM virtual_track_status vts " +
				"JOIN track_info ti ON ti.track_info_id = vts.parent_track_info_id " +
				"WHERE vts.child_user_id = " + iChildUserID + " " +
				(dtTo != DateTime.MinValue ? "AND ti.min_time_stamp <= " + DAOBase.BuildDateTimeString(dtTo) + " " : "") +
				(dtFrom != DateTime.MaxValue ? "AND ti.max_time_stamp >= " + DAOBase.BuildDateTimeString(dtFrom) + " " : "");

			foreach (IDataReader dr in Execute())
			{
				yield return new VirtualTrackStatusBag(
					GetInteger(dr, "virtual_track_status_id"), 
					GetInteger(dr, "parent_track_info_id"),
					GetInteger(dr, "parent_user_id"),
					GetInteger(dr, "child_user_id"),
					GetString(dr, "track_category_id"),
					GetInteger(dr, "clean_count"),
					GetInteger(dr, "gate_event_expression_evaluator_id")
				);
			}
		}

		/// <summary>
		/// Keeps only this track's status rows whose clean_count differs from the track's
		/// dirty_count.
		/// </summary>
		public IEnumerable<VirtualTrackStatusBag> GetDirtyByParentTrack(int iTrackInfoID)
		{
			m_strSqlCommand = "SELECT vts.* FROM virtual_track_status vts " +
				"JOIN track_info ti ON ti.track_info_id = vts.parent_track_info_id " +
				"WHERE vts.parent_track_info_id = " + iTrackInfoID + " " + "AND vts.clean_count <> ti.dirty_count";

			foreach (IDataReader dr in Execute())
			{
				yield return new VirtualTrackStatusBag(
					GetInteger(dr, "virtual_track_status_id"),
					GetInteger(dr, "parent_track_info_id"),
					GetInteger(dr, "parent_user_id"),
					GetInteger(dr, "child_user_id"),
					GetString(dr, "track_category_id"),
					GetInteger(dr, "clean_count"),
					GetInteger(dr, "gate_event_expression_evaluator_id")
				);
			}
		}

		/// <summary>
		/// Returns every status row of one track whatever its state. The join only requires that
		/// the track_info row exists.
		/// </summary>
		public IEnumerable<VirtualTrackStatusBag> GetByParentTrack(int iTrackInfoID)
		{
			m_strSqlCommand = "SELECT vts.* FROM virtual_track_status vts " +
				"JOIN track_info ti ON ti.track_info_id = vts.parent_track_info_id " +
				"WHERE vts.parent_track_info_id = " + iTrackInfoID + " ";

			foreach (IDataReader dr in Execute())
			{
				yield return new VirtualTrackStatusBag(
					GetInteger(dr, "virtual_track_status_id"),
					GetInteger(dr, "parent_track_info_id"),
					GetInteger(dr, "parent_user_id"),
					GetInteger(dr, "child_user_id"),
					GetString(dr, "track_category_id"),
					GetInteger(dr, "clean_count"),
					GetInteger(dr, "gate_event_expression_evaluator_id")
				);
			}
		}

		/// <summary>
		/// Yields one bag per distinct pair of parent user and evaluator id across the given
		/// tracks. All other bag fields are 0 or an empty string because the query does not select
		/// them.
		/// </summary>
		public IEnumerable<VirtualTrackStatusBag> GetAllByParentTrackInfoID(int[] arrParentTrackInfoID)
		{
			m_strSqlCommand = "SELECT DISTINCT vts.parent_user_id, vts.gate_event_expression_evaluator_id " +
				"FROM virtual_track_status vts " +
				"WHERE vts.parent_track_info_id IN " + DAOBase.BuildWhereInSQLString(arrParentTrackInfoID);

			foreach (IDataReader dr in Execute())
			{
				yield return new VirtualTrackStatusBag(
					0,
					0,
					GetInteger(dr, "parent_user_id"),
					0,
					string.Empty,
					0,
					GetInteger(dr, "gate_event_expression_evaluator_id")
				);
			}
		}

		public IEnumerable<int> GetChildUserIDByParent(int iParentUserID, DateTime dtFrom, DateTime dtTo)
		{
			// The time conditions keep tracks whose span overlaps the window. For example, a
			// 10:00–11:00 track matches a 10:30–12:00 window because 11:00 >= 10:30 and 10:00 <=
			// 12:00. GROUP BY returns each child once.
			m_strSqlCommand = "SELECT vts.child_user_id FROM track_info ti " +
				"JOIN virtual_track_status vts ON ti.track_info_id = vts.parent_track_info_id " +
				"WHERE ti.owner_id = " + iParentUserID + " " +
				"AND ti.max_time_stamp >= " + DAOBase.BuildDateTimeString(dtFrom) + " " + 
				"AND ti.min_time_stamp <= " + DAOBase.BuildDateTimeString(dtTo) + " " +
				"GROUP BY vts.child_user_id";

			foreach (IDataReader dr in Execute())
				yield return GetInteger(dr, "child_user_id");
		}

		public IEnumerable<int> GetParentUserIDByChild(int iChildUserID, DateTime dtFrom, DateTime dtTo)
		{
			// Mirrors GetChildUserIDByParent, returning each owner once. Both bounds are always
			// applied here, with no sentinel checks.
			m_strSqlCommand = "SELECT ti.owner_id FROM track_info ti " +
				"JOIN virtual_track_status vts ON ti.track_info_id = vts.parent_track_info_id " +
				"WHERE vts.child_user_id = " + iChildUserID +  " " +
				"AND ti.max_time_stamp >= " + DAOBase.BuildDateTimeString(dtFrom) + " " + 
				"AND ti.min_time_stamp <= " + DAOBase.BuildDateTimeString(dtTo) + " " +
				"GROUP BY ti.owner_id";

			foreach (IDataReader dr in Execute())
				yield return GetInteger(dr, "owner_id");
		}

		#endregion

		#region Protected methods 

		/// <summary>
		/// Returns the query stored by the last public method that ran.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return m_strSqlCommand;
		}

		#endregion
	}
}
