/*
 * Reads track_info rows in bulk and turns each one into a TrackInfoBag, selected either by a list
 * of IDs or by owner and time range. Each query method stores its SQL in a field that
 * GetSqlCommand hands to the base reader's Execute, and ReaderToBag maps the current row. The SQL
 * Server and MySQL subclasses add nothing.
 */
using System;
using System.Collections.Generic;
using Privitix.Geo;
using Privitix.DAO;

namespace WelmeRel.Tracks.DAO
{
	public abstract class TrackInfoReaderDAOSQL : DAOReaderBase
	{
		string m_strSQL;

		public TrackInfoReaderDAOSQL()
		{ }


		public virtual IEnumerable<TrackInfoBag> GetTrackInfos(IEnumerable<int> iArrTrackInfos)
		{
			// Because this is an iterator, the SQL is built only when enumeration starts, not when
			// the method is called.
			m_strSQL = "SELECT ti.* FROM track_info ti WHERE ti.track_info_id IN " + BuildWhereInSQLString<int>(iArrTrackInfos) + " ";

			foreach (System.Data.IDataReader reader in Execute())
				yield return ReaderToBag();
		}

		public IEnumerable<TrackInfoBag> GetTrackInfoByUser(IEnumerable<int> arrUserId, DateTime dtFrom, DateTime dtTo)
		{
			// The inner join drops tracks whose category has no track_category row, and deleted
			// tracks are excluded.
			m_strSQL =
				"SELECT ti.* FROM track_info ti " +
				"JOIN track_category tc ON tc.track_category_id = ti.track_category_id " +
				"WHERE ti.owner_id IN " + BuildWhereInSQLString<int>(arrUserId) +
				(dtFrom == DateTime.MinValue ? " " : " AND " + BuildDateTimeString(dtFrom) + " <= ti.max_time_stamp ") +
				(dtTo == DateTime.MaxValue ? " " : "AND " + BuildDateTimeString(dtTo) + " >= ti.min_time_stamp ") +
				"AND ti.deleted = 0 ";
			foreach (System.Data.IDataReader reader in Execute())
				yield return ReaderToBag();
		}

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		protected TrackInfoBag ReaderToBag()
		{
			// Reads from the row the base reader is currently positioned on, so it only gives
			// meaningful data inside an Execute loop.
			TrackInfoBag ti = new TrackInfoBag(
				GetInteger("track_info_id"),
				GetInteger("owner_id"),
				GetString("track_category_id"),
				GetString("Name"),
				GetString("Description"),
				GetDouble("total_distance"),
				-1,
				GetBoundingBox(),
				new Position(GetDouble("start_longitude"), GetDouble("start_latitude")),
				new Position(GetDouble("end_longitude"), GetDouble("end_latitude")),
				GetInteger("dirty_count"));
			return ti;
		}
	}

	public class TrackInfoReaderDAOMSSQL : TrackInfoReaderDAOSQL
	{
		public TrackInfoReaderDAOMSSQL() : base()
		{}
	}

	public class TrackInfoReaderDAOMySQL : TrackInfoReaderDAOSQL
	{
		public TrackInfoReaderDAOMySQL() : base()
		{}
	}
}
