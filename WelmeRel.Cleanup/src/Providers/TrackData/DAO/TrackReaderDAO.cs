/*
 * Reads track_info rows for a set of owners whose max_time_stamp lies before a cutoff, turning
 * each row into a TrackInfoBag.
 */
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Tracks;
using System.Data;
using System;

namespace WelmeRel.Cleanup.Providers.TrackData.DAO
{
  public class TrackReaderDAO : DAOReaderBase
  {
		private string m_strSQL = null;

    public IEnumerable<TrackInfoBag> GetTrackInfoByPeriod( List<int> lstUserIDs, DateTime dtPeriod )
    {
      // The SQL is stored in the field that GetSqlCommand hands to Execute, so it must be set
      // first. Because this is an iterator, it runs only when enumeration starts. An empty user
      // list becomes "(0)" to keep the IN clause valid.
      m_strSQL =
        "SELECT DISTINCT * FROM track_info WHERE owner_id IN " + ( lstUserIDs.Count > 0 ? BuildWhereInSQLString( lstUserIDs ) : "(0)" ) +
        " AND max_time_stamp < " + BuildDateTimeString( dtPeriod );

      foreach( IDataReader dr in Execute() )
      {
        yield return new TrackInfoBag(
          GetInteger( "track_info_id" ),
          GetInteger( "owner_id" ),
          GetString ( "track_category_id" ),
          GetString ( "Name" ),
          GetString ( "Description" ),
          GetDouble ( "total_distance" ),
          -1,
          GetBoundingBox(),
          GetInteger( "dirty_count" )
        );
      }
    }

		protected override String GetSqlCommand()
		{
			return m_strSQL;
		}
  }
}
