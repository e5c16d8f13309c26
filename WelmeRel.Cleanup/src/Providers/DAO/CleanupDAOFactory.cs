/*
 * Chooses one set of data-access objects for the configured database type and hands it out to
 * cleanup code. Two concrete factories, one per supported database, build the same four DAO kinds.
 * GetDAOFactory reads DatabaseType, creates the matching factory, and caches it in a static field
 * for later calls.
 */
using Privitix.DAO;
using System.Threading;
using WelmeRel.Cleanup.Providers.Session.DAO;
using WelmeRel.Cleanup.Providers.TrackData.DAO;
using Privitix.Threading;

namespace WelmeRel.Cleanup.Providers.DAO
{
  /// <summary>
  /// Every call returns a new DAO instance, and nothing is cached here. The MSSQL factory below
  /// works the same way.
  /// </summary>
  public class CleanupMySQLDAOFactory : CleanupDAOFactory
  {
    public override SessionDAO GetSessionDAO()
    {
      return new SessionDAOMySQL();
    }

    public override TrackDataDAO GetTrackDataDAO()
    {
      return new TrackDataDAOMySQL();
    }

    public override GateMessageDAO GetGateMessageDAO()
    {
      return new GateMessageDAOMySQL();
    }

    public override GateMessageRecordLatestDAO GetGateMessageRecordLatestDAO()
    {
      return new GateMessageRecordLatestDAOMySQL();
    }
  }

  public class CleanupMSSQLDAOFactory : CleanupDAOFactory
  {
    public override SessionDAO GetSessionDAO()
    {
      return new SessionDAOMSSQL();
    }

    public override TrackDataDAO GetTrackDataDAO()
    {
      return new TrackDataDAOMSSQL();
    }

    public override GateMessageDAO GetGateMessageDAO()
    {
      return new GateMessageDAOMSSQL();
    }

    public override GateMessageRecordLatestDAO GetGateMessageRecordLatestDAO()
    {
      return new GateMessageRecordLatestDAOMSSQL();
    }
  }

  public abstract class CleanupDAOFactory : DAOFactory
  {
    /// <summary>
    /// Shared by all callers and threads. It is assigned only inside the lock, and the first null
    /// check reads it without the lock.
    /// </summary>
    private static CleanupDAOFactory m_daoFactory = null;

    /// <summary>
    /// Each concrete factory must supply all four members for its own database.
    /// </summary>
    public abstract SessionDAO GetSessionDAO();
    public abstract TrackDataDAO GetTrackDataDAO();
    public abstract GateMessageDAO GetGateMessageDAO();
    public abstract GateMessageRecordLatestDAO GetGateMessageRecordLatestDAO();

    /// <summary>
    /// Double-checked locking creates the factory once per process.
    /// </summary>
    public static CleanupDAOFactory GetDAOFactory()
    {
      if( m_daoFactory == null )
      {
        using( TimedLock.Lock( typeof( CleanupDAOFactory ) ) )
        {
          if( m_daoFactory == null )
          {
            // Any database type other than MySQL or MSSQL leaves the factory null, and it is
            // checked again on the next call.
            switch( DatabaseType )
            {
              // A string switch matches exactly and is case-sensitive, so a value such as "mysql"
              // falls to the default case.
              case "MySQL":
                m_daoFactory = new CleanupMySQLDAOFactory();
                break;
              case "MSSQL":
                m_daoFactory = new CleanupMSSQLDAOFactory();
                break;
              default:
                break;
            }
          }
        }
      }

      return m_daoFactory;
    }
  }
}
