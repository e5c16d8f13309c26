/*
 * Declares batch deletes of expired sessions and old queued commands, with one implementation per
 * SQL dialect: one caps the batch with TOP, the other with LIMIT. Each returns the row count from
 * ExecuteNonQuery, which callers compare with iCount to tell whether more rows may remain.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Cleanup.Providers.Session.DAO
{
  public abstract class SessionDAO : DAOBase
  {
    public abstract int RemoveSessionsByPeriod( DateTime dtPeriod, int iCount );
    public abstract int RemoveCommandsByPeriod( DateTime dtPeriod, int iCount );

    public SessionDAO() : base( null ) {}
  }

  public class SessionDAOMSSQL : SessionDAO
  {
    public override int RemoveSessionsByPeriod( DateTime dtPeriod, int iCount )
    {
      return ExecuteNonQuery( "DELETE TOP(" + iCount + ") FROM sessions WHERE expire < " + BuildDateTimeString( dtPeriod ) );
    }

    public override int RemoveCommandsByPeriod( DateTime dtPeriod, int iCount )
    {
      // Queue items marked guaranteed are excluded and kept regardless of age.
      return ExecuteNonQuery( "DELETE TOP(" + iCount + ") FROM cmd_queue_item WHERE timestamp_queued < " + BuildDateTimeString( dtPeriod ) + " AND guaranteed <> 1 " );
    }
  }

  public class SessionDAOMySQL : SessionDAO
  {
    public override int RemoveSessionsByPeriod( DateTime dtPeriod, int iCount )
    {
      return ExecuteNonQuery( "DELETE FROM sessions WHERE expire < " + BuildDateTimeString( dtPeriod ) + " LIMIT " + iCount );
    }

    public override int RemoveCommandsByPeriod( DateTime dtPeriod, int iCount )
    {
      return ExecuteNonQuery( "DELETE FROM cmd_queue_item WHERE timestamp_queued < " + BuildDateTimeString( dtPeriod ) + " AND guaranteed <> 1 LIMIT " + iCount );
    }
  }
}
