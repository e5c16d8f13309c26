/*
 * SQL Server variant of the track info item. Its only addition is SetDirty, which raises
 * dirty_count and stamps dirty_time_stamp with GETUTCDATE() for the listed owners' tracks that lie
 * entirely inside the date range.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Tracks.DAO
{
	public class TrackInfoDAOMSSQL : TrackInfoDAOSQL
	{
		public TrackInfoDAOMSSQL() : base() { }

		public override int SetDirty(List<int> lstUserIDs, DateTime dtFrom, DateTime dtTo)
		{
			return ExecuteNonQuery(
				"UPDATE track_info SET dirty_count = dirty_count + 1, dirty_time_stamp = GETUTCDATE() " +
				"WHERE owner_id IN " + DAOBase.BuildWhereInSQLString<int>(lstUserIDs) +
				" AND min_time_stamp >= " + BuildDateTimeString(dtFrom) +
				" AND max_time_stamp <= " + BuildDateTimeString(dtTo));
		}
	}
}
